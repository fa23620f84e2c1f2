/*
 * The jobs a staff member can be sent to, one WorkingsListRow per work; opened from the staff
 * list with the row's CharactersRow, which the rows and the detail share.
 */
using UniRx;
using JALRERA.Manager;
using JALRERA.UI;
using JALRERA.Utility;

namespace JALRERA.Hostesses
{
    public class WorkingsList : BaseListContents<WorkingsList>
    {
        public ReactiveProperty<CharactersRow> CharactersRow;

        protected override void Start()
        {
            base.Start();
            AnalyticsManager.ContentScreen("仕事派遣", "WorkingsList");
            _rectContentsParent.RemoveChildrens();
            Works.Rows().ToObservable()
                .SelectMany(worksRow => WorkingsListRow.CreateAsObservable(CharactersRow, worksRow))
                .Subscribe(row => SetScrollContents(row));
        }
    }
}
