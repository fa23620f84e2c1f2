/*
 * Lists every job: it logs the screen, clears old rows, then adds one WorkListRow per Works row in
 * arrival order.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using JALRERA;
using JALRERA.UI;
using JALRERA.Manager;
using JALRERA.Utility;

namespace JALRERA.Hostesses {
	public class WorkList : BaseListContents<WorkList> {
		protected override void Start() {
			base.Start();
			AnalyticsManager.ContentScreen("仕事紹介", "WorkList");
			_rectContentsParent.RemoveChildrens();
			Works.Rows().ToObservable().SelectMany<WorksRow, WorkListRow>(WorkListRow.CreateAsObservable).Subscribe((row)=>{
				this.SetScrollContents(row);
			} );
        }
	}
}
