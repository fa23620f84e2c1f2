/*
 * The slot scene (Slot). The casino loads it alone and then hands over the grade and rate through
 * SlotMachineSetting, the machine's own setting.
 */
using UniRx;
using UnityEngine;

namespace JALRERA.Hostesses
{
    public class SlotScene : UI.BaseScene
    {
        [SerializeField] Slot.SlotMachine _slotMachine;

        public ReactiveProperty<Slot.Setting> SlotMachineSetting
        {
            get { return _slotMachine.SettingProperty; }
        }
    }
}
