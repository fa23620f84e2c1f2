/*
 * Debug menu that writes typed values straight into DataManager.SaveData. Start wires every
 * control with UniRx subscriptions: one button shows the menu panel and another hides it. Each
 * input field overwrites one save value on every text change, after clamping it to a range: credit
 * (Dia), money, gacha tickets in HoldItems and cabaret club tickets. A further button restores the
 * cabaret club tickets through SaveData.RecoveryTicket.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using JALRERA.Manager;
using LitJson;
using JALRERA.Hostesses;

namespace JALRERA.UI
{
    public class DebugButton : ContentChildren<DebugButton>
    {
        [SerializeField] Button _btnDebugOpen = default;
        /// <summary>
        /// Panel holding the debug controls, shown and hidden by the open and close buttons.
        /// </summary>
        [SerializeField] GameObject _panelMenu = default;

        [SerializeField] InputField _inputCredit = default;
        [SerializeField] InputField _inputMoney = default;
        [SerializeField] InputField _inputGacha = default;
        [SerializeField] InputField _inputTicket = default;
        [SerializeField] Button _btnFullRecoverTicket = default;

        [SerializeField] Button _btnLINELogin = default;
        [SerializeField] Button _btnLINEWebLogin = default;

        [SerializeField] Button _btnOpenStg = default;

        [SerializeField] Button _btnDebugClose = default;

        private void Start()
        {
            // LINE
            _btnLINELogin.OnClickAsObservable().Subscribe(_ =>
            {
            });
            _btnLINEWebLogin.OnClickAsObservable().Subscribe(_ =>
            {
            });

            // Open Stg
            _btnOpenStg.OnClickAsObservable().Subscribe(_ =>
            {
            });

            // Debugメニュー
            _btnDebugOpen.OnClickAsObservable().Subscribe(_ =>
            {
                _panelMenu.SetActive(true);
            });

            // クレジット最大数
            _inputCredit.OnValueChangedAsObservable().Subscribe(a =>
            {
                int credit;
                // Text that is empty, non-numeric or outside the int range fails TryParse, so the
                // saved value stays unchanged.
                if (int.TryParse(a, out credit))
                {
                    // Clamps to 0..999, for example "1500" gives 999 and "-5" gives 0.
                    if (credit < 0) credit = 0;
                    else if (999 <= credit) credit = 999;
                    DataManager.SaveData.Dia = credit;
                }
            });
            // 所持金最大数
            _inputMoney.OnValueChangedAsObservable().Subscribe(a =>
            {
                long money;
                // Parsed as a 64-bit value so that amounts above the int range can be entered.
                if (Int64.TryParse(a, out money))
                {
                    // Clamps to 0..999999999999, for example "2000000000000" gives 999999999999.
                    if (money < 0) money = 0;
                    else if (999999999999 <= money) money = 999999999999;
                    DataManager.SaveData.Money = money;
                }
            });
            // ガチャチケット最大数
            _inputGacha.OnValueChangedAsObservable().Subscribe(a =>
            {
                int gachaTicket;
                if (int.TryParse(a, out gachaTicket))
                {
                    if (gachaTicket < 0) gachaTicket = 0;
                    else if (999 <= gachaTicket) gachaTicket = 999;

                    // The item row is looked up on each change so that the count is stored under
                    // that item's ID.
                    var item = Items.GetRow(Hostesses.ItemID.GachaTicket);
                    // The indexer assignment replaces any existing count for that ID.
                    DataManager.SaveData.HoldItems[item.ID] = gachaTicket;
                }
            });
            // キャバクラチケット最大数
            _inputTicket.OnValueChangedAsObservable().Subscribe(a =>
            {
                int ticket;
                if (int.TryParse(a, out ticket))
                {
                    // The upper bound comes from SaveData.MaxCabaretClubTicket, so a larger entry
                    // is cut to that maximum.
                    if (ticket < 0) ticket = 0;
                    else if (SaveData.MaxCabaretClubTicket <= ticket) ticket = SaveData.MaxCabaretClubTicket;
                    DataManager.SaveData.CabaretClubTicket = ticket;
                }
            });
            // キャバクラチケット全回復
            _btnFullRecoverTicket.OnClickAsObservable().Subscribe(_ =>
            {
                DataManager.SaveData.RecoveryTicket();
            });

            // Debugを閉じる
            _btnDebugClose.OnClickAsObservable().Subscribe(_ =>
            {
                _panelMenu.SetActive(false);
            });
        }

    }
}
