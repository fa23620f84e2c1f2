/*
 * Shows one row of the event reward table. A normal row has a rank label, up to three reward icons
 * and a text list of rewards. A row with ranking value 9 instead shows one footer line saying when
 * rewards are delivered. Start reads _ranking once to pick the layout. For non-footer rows it then
 * subscribes to CastGraphRankDataProperty and rebuilds the item text and icon rows from each rank
 * data it receives. _ranking, and _distribution_day for the footer, must hold their values before
 * Start runs; CastGraphList sets both in the Create callback.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UniRx;
using System;
using JALRERA.Utility;
using ItemCategory = JALRERA.Hostesses.CastGraphRewardRow.ItemCategory;

namespace JALRERA.Hostesses
{
    public class CastGraphCompensationRow : JALRERA.UI.ContentChildren<CastGraphCompensationRow>
    {
        [SerializeField]
        public Text _txtRank = null;

        [SerializeField]
        RawImage _imgRank = null;

        [SerializeField]
        public Text _txtItem = null;

        [SerializeField]
        public Text _txtContents = null;

        [SerializeField]
        Image _imgUnderLine = null;

        [SerializeField]
        protected RectTransform _castGraphRewardRow = null;

        public IntReactiveProperty _ranking = new IntReactiveProperty();

        public StringReactiveProperty _distribution_day = new StringReactiveProperty();

        public ReactiveProperty<CastGraphData.RankData> CastGraphRankDataProperty = new ReactiveProperty<CastGraphData.RankData>();

        void Start()
        {
            
            // The text and underline start in the normal-row state; only the footer case below
            // swaps them.
            _txtContents.gameObject.SetActive(false);
            _imgUnderLine.gameObject.SetActive(true);
            // Ranks 1 to 3 load the medal texture "ID_<rank>" from sprites/rankings and get a
            // gold, silver or bronze label; rank 2, for example, loads "ID_2" and shows "2位".
            switch (_ranking.Value)
            {
                case 1:
                    var rank1Path = "ID_" + _ranking.Value;
                    _imgRank.LoadingTexture("sprites/rankings", rank1Path);
                    _txtRank.text = _ranking.Value + "位";
                    _txtRank.color = Colors.lightYellow;
                    break;
                case 2:
                    var rank2Path = "ID_" + _ranking.Value;
                    _imgRank.LoadingTexture("sprites/rankings", rank2Path);
                    _txtRank.text = _ranking.Value + "位";
                    _txtRank.color = Colors.silver;
                    break;
                case 3:
                    var rank3Path = "ID_" + _ranking.Value;
                    _imgRank.LoadingTexture("sprites/rankings", rank3Path);
                    _txtRank.text = _ranking.Value + "位";
                    _txtRank.color = Colors.bronze;
                    break;
                // 9 is the footer value that CastGraphList gives the extra row after the tiers, so
                // everything but the delivery message is hidden.
                case 9:
                     _imgRank.gameObject.SetActive(false);
                     _txtRank.gameObject.SetActive(false);
                     _txtItem.gameObject.SetActive(false);
                     _imgUnderLine.gameObject.SetActive(false);
                     _txtContents.gameObject.SetActive(true);
                     _txtContents.text = "報酬は" + _distribution_day.Value + "にプレゼントボックスに送られます";
                    break;
                // Every other rank hides the medal and shows the same fixed, centred label,
                // whatever its actual number.
                default:
                    _imgRank.gameObject.SetActive(false);                   
                    _txtRank.text = "4位〜\n6位";
                    _txtRank.alignment = TextAnchor.MiddleCenter;
                    break;
            }
            // The footer row has no rank data, so it never subscribes.
            if (_ranking.Value != 9)
            {
                CastGraphRankDataProperty.Subscribe(rankingData =>
                {
                    // The text is rebuilt from empty for each rank data value.
                    var itemText = string.Empty;
                    int count = 0;
                    rankingData.items.ForEach(rankingItemData =>
                    {
                        // A newline goes in before every item after the first, so a Dia entry of
                        // 100 followed by an Items entry named X with value 2 gives "キュレジット ×100"
                        // and "X ×2" on two lines.
                        if (itemText.Length != 0)
                        {
                            itemText += "\n";
                        }

                        // Categories without a case here (Characters, Works, Money, or an unknown
                        // id) add no text and take back their newline. They are still counted, and
                        // can still get an icon row.
                        var enumItemCategory = (ItemCategory)Enum.ToObject(typeof(ItemCategory), rankingItemData.category_id);
                        
                        switch (enumItemCategory)
                        {
                            case ItemCategory.Dia:                                
                                itemText += "キュレジット ×" + rankingItemData.value.ToString();
                                break;
                            case ItemCategory.Items:
                                itemText += rankingItemData.name + " ×" + rankingItemData.value.ToString();
                                break;
                            case ItemCategory.Presents:
                                itemText += "アバターアイテム";
                                break;
                            case ItemCategory.Still:
                                itemText += "特別なスチル";
                                break;
                            default:
                                itemText = itemText.TrimEnd('\n');
                                break;
                        }
                        // count rises for every item, with or without text, so icon rows are made
                        // for the first three items in list order.
                        count++;

                        if (count <= 3) {
                            JALRERA.UI.ContentChildren<CastGraphRewardRow>.Create(row => {
                                row.CastGraphRankItemDataProperty.SetValueAndForceNotify(rankingItemData);
                                row.SetParent(_castGraphRewardRow);
                            });
                        }
                    });
                    // The text is written once, after every item has been added.
                    _txtItem.text = itemText;                                      
                });
            }
        }
    }
}
