/*
 * Shows one reward item as an icon, with an optional count, chosen from the item's category_id
 * each time CastGraphRankItemDataProperty changes. CastGraphCompensationRow also uses ItemCategory
 * to build its reward text.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UniRx;
using System;
using JALRERA.Utility;

namespace JALRERA.Hostesses
{
    public class CastGraphRewardRow : JALRERA.UI.ContentChildren<CastGraphRewardRow>
    {
        [SerializeField]
        RawImage _imgIcon = null;

        [SerializeField]
        public Text _txtValue = null;

        public ReactiveProperty<CastGraphData.RankItemData> CastGraphRankItemDataProperty = new ReactiveProperty<CastGraphData.RankItemData>();

        public enum ItemCategory {
            Dia = 1,
            Items = 2,
            Presents = 3,
            Characters = 4,
            Works = 5,
            Money = 6,
            Still = 7
        }
        
        void Start()
        {
            CastGraphRankItemDataProperty.Subscribe(itemData =>
            {
            // Enum.ToObject accepts ids outside the defined values; such a value matches no case
            // below.
            var enumItemCategory = (ItemCategory)Enum.ToObject(typeof(ItemCategory), itemData.category_id);
            
            // Characters, Works, Money and unknown ids have no case, so the icon and count keep
            // whatever they showed before.
            switch (enumItemCategory)
            {
                case ItemCategory.Dia:
                    // Dia always uses the fixed item icon "ID_6", while Items loads the icon named
                    // by item_id.
                    _imgIcon.LoadingTexture("sprites/items", "ID_6");
                    _txtValue.gameObject.SetActive(true);
                    _txtValue.text = itemData.value.ToString();
                    break;
                case ItemCategory.Items:
                    _imgIcon.LoadingTexture("sprites/items", itemData.item_id);
                    _txtValue.gameObject.SetActive(true);
                    _txtValue.text = itemData.value.ToString();
                    break;
                // Presents only hide the count; no icon is loaded for them here.
                case ItemCategory.Presents:
                    _txtValue.gameObject.SetActive(false);  
                    break;      
                case ItemCategory.Still:
                    // A still loads the "Empty" image from the still utility folder, not a picture
                    // of the still itself.
                    var directoryPath = string.Format("sprites/casts/album/still/{0}", "utility");
                    _imgIcon.LoadingTexture(directoryPath, "Empty");
                    _txtValue.gameObject.SetActive(false);  
                    break;
                }
            });
        }
    }
}
