/*
 * Shows one cast in the money ranking: name, icon, formatted money and rank, redrawn for each
 * value pushed into CastGraphRankingDataProperty.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UniRx;
using System;
using JALRERA.Utility;

namespace JALRERA.Hostesses
{
    public class CastGraphRankingRow : JALRERA.UI.ContentChildren<CastGraphRankingRow>
    {
        [SerializeField]
        public Text _txtRank = null;

        [SerializeField]
        Text _txtName = null;

        [SerializeField]
        RawImage _imgCast = null;

        [SerializeField]
        Text _txtValue = null;

        public ReactiveProperty<CastsRow> CastsRow;
        public ReactiveProperty<CastGraphData.GraphData> CastGraphRankingDataProperty = new ReactiveProperty<CastGraphData.GraphData>();

        void Start()
        {
            CastGraphRankingDataProperty.Subscribe(sortGraphData =>
            {
                var castRow = Casts.GetRow(sortGraphData.cast_id);
                _txtName.text = castRow.Name;
                _imgCast.LoadingTexture("sprites/casts/boxicon", castRow.ID);
                // The format adds thousands separators and the unit, so 1234567 becomes
                // "1,234,567マニー".
                _txtValue.text = sortGraphData.money.ToString("#,0マニー");
                // The rank comes from the data, not from the row's place in the sorted list; 0
                // means unranked and shows "-".
                if (sortGraphData.rank == 0)
                {
                    _txtRank.text = "-";
                }
                else
                {
                    _txtRank.text = sortGraphData.rank.ToString();
                }
                
            });
        }
    }
}
