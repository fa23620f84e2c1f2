/*
 * Detail screen for one cast. The CastsRow subscription fills the name and images, tints the name
 * outline and profile sheet with the cast's theme color, and rebuilds one profile row per
 * CastQuestions row. The avatar and album buttons open those screens and hand them this same
 * CastsRow property. The change button opens ItemDetail for the BoysMediator item. After the item
 * is used, the cast is selected, the data is saved, user info is sent to the server, and then this
 * view and CastList are re-notified.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using Network;
using Network.IO;
using JALRERA.Manager;
using JALRERA.UI;
using JALRERA.UI.uGUI;
using JALRERA.Utility;

namespace JALRERA.Hostesses
{
    public class CastDetail : BaseListContents<CastDetail>
    {
        [Header("Button")]
        [SerializeField]
        private Button _btnAvater;
        [SerializeField]
        private Button _btnAlbum;
        [SerializeField]
        private Button _btnChange;
        [Header("Contents")]
        [SerializeField]
        private Image _imgBackground;
        [SerializeField]
        private RawImage _imgRibbon;
        [SerializeField]
        private Image _imgCast;
        [SerializeField]
        private Text _txtName;
        [SerializeField]
        private uGUIRichOutline _outlineName;
        [Header("Profiles")]
        [SerializeField]
        private Image _imgProfileFrame;
        [SerializeField]
        private uGUIRichOutline _outlineProfileTitle;
        [SerializeField]
        private Image _imgLineFirst;

        public ReactiveProperty<CastsRow> CastsRow;

        protected override void Start()
        {
            base.Start();
            AnalyticsManager.ContentScreen("キャスト詳細", "CastDetail");

            _btnAvater
                .OnClickAsObservable()
                .Where(_ => IsShown)
                .Subscribe(_ => {
                    AnalyticsManager.SelectContent("ボタン", "アバター");
                    SoundManager.PlaySE("OK");
                    TweenBaseObject<CastAvatar>.ShowContentsAsObservable(null)
                        .Subscribe(castAvatar => {
                            // The same ReactiveProperty instance is shared, so a forced notify
                            // inside CastAvatar also reruns this screen's CastsRow subscription.
                            castAvatar.CastsRow = CastsRow;
                            castAvatar.OnCloseComplete += () =>
                            {
                                AnalyticsManager.ContentScreen("キャスト詳細", "CastDetail");
                            };
                        });
                });

            _btnAlbum
                .OnClickAsObservable()
                .Where(_ => IsShown)
                .Subscribe(_ => {
                    AnalyticsManager.SelectContent("ボタン", "アルバム");
                    SoundManager.PlaySE("OK");
                    TweenBaseObject<CastAlbum>.ShowContentsAsObservable(null)
                        .Subscribe(castAlbum => {
                            castAlbum.CastsRow = CastsRow;
                            castAlbum.OnCloseComplete += () =>
                            {
                                AnalyticsManager.ContentScreen("キャスト詳細", "CastDetail");
                            };
                        });
                });

            _btnChange
                .OnClickAsObservable()
                .Where(_ => IsShown)
                .Subscribe(_ => {
                    AnalyticsManager.SelectContent("ボタン", "ボーイに口利き");
                    SoundManager.PlaySE("OK");

                    // The current cast's name is captured before the item is used, so the
                    // analytics call can report the old and new names.
                    var prevCastName = Casts.CurrentRow().Name;
                    TweenBaseObject<ItemDetail>.ShowContentsAsObservable(null)
                        .Subscribe(itemDetail => {
                            itemDetail.ContentsUpdate(Items.GetRow(ItemID.BoysMediator), null, CastsRow.Value);
                            itemDetail.OnUseItemComplete += () => {
                                CastsRow.Value.Select();

                                DataManager
                                    .SaveAsObservable(MultiIoOptionTarget.Firebase)
                                    .Concat(new[] { ApiManager.UpdateUserInfoAsObservable(string.Empty, CastsRow.Value.ID)})
                                    .DoOnCompleted(() => { AnalyticsManager.CharacterChange(prevCastName, Casts.CurrentRow().Name); })
                                    .DoOnCompleted(() => {
                                        AnalyticsManager.ContentScreen("キャスト詳細", "CastDetail");
                                        _btnChange.gameObject.SetActive(false);
                                        Dialog.Open(
                                            DialogStyle.OK, 
                                            string.Format("{0} に指名変更しました", CastsRow.Value.Name));
                                        CastsRow.CurrentForceNotify();
                                        // FindObjectOfType requires a CastList in the scene.
                                        // Re-notifying its list redraws the rows after the
                                        // selection change.
                                        FindObjectOfType<CastList>().CastsRowList.CurrentForceNotify();
                                    }).Subscribe();
                            };
                        });
                });

            CastsRow
                .Where(a => a != null)
                .Subscribe(castsRow => {
                    _txtName.text = castsRow.Name;

                    // Viewの更新をここで!
                    _imgRibbon.LoadingTexture("sprites/casts/ribbons", castsRow.ID);
                    _imgCast.LoadingTexture("sprites/casts/characters", castsRow.ID);
                    _imgBackground.LoadingTexture("sprites/casts/panelbackground", castsRow.ID);

                    var themaColor = castsRow.ThemeColor();
                    _outlineName.effectColor = themaColor;

                    _btnAlbum.gameObject.SetActive(true);
                    _btnAvater.gameObject.SetActive(true);
                    // The change button starts hidden on every refresh. It is shown below only for
                    // a cast that is enabled and not already selected.
                    _btnChange.gameObject.SetActive(false);
                    _scrollRect.gameObject.SetActive(true);

                    // キャストのプロフィールシートカラー
                    _imgProfileFrame.color = themaColor;
                    _outlineProfileTitle.effectColor = themaColor;
                    _imgLineFirst.color = themaColor;

                    if (!castsRow.IsSelected() && castsRow.Enable)
                    {
                        _btnChange.gameObject.SetActive(true);
                    }

                    // The profile rows are cleared first, so each notify rebuilds them instead of
                    // appending to them.
                    _rectContentsParent.RemoveChildrens();
                    CastQuestions.Rows()
                        .ToObservable()
                        .SelectMany(row => CastProfileListRow.CreateAsObservable(castsRow, row))
                        .Subscribe(row => {
                            row.SetParent(_rectContentsParent);
                        });
                }).AddTo(this);

        }
    }
}
