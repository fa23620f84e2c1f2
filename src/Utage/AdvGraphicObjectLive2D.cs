/*
 * The Live2D add-on's graphic object: shows a character's Live2D model in a scenario. It loads the
 * model through Live2DModelData from the files the engine has loaded and starts the idle motions;
 * each frame it plays the next motion when one ends, breathes, and moves the mouth while the
 * scenario plays.
 */
using UnityEngine;

namespace Utage
{
    public class AdvGraphicObjectLive2D : AdvGraphicObject
    {
        const float PixelsToUnits = 100f;
        const float TextLipSyncSpeed = 4f;

        readonly Live2DModelBreath breath = new Live2DModelBreath();
        readonly Live2DModelLipSync lipSync = new Live2DModelLipSync();
        AdvEngine engine;

        public Live2DModelData ModelData { get; private set; }

        public override void ChangeResource(GraphicInfoList graphic)
        {
            engine = GetComponentInParent<AdvEngine>();
            ModelData = new Live2DModelData(graphic, gameObject.layer, PixelsToUnits);
            ModelData.ChangeRandomMotion(ModelData.MotionGroupNameIdle);
            ModelData.IsInit = true;
        }

        void Update()
        {
            if (ModelData == null)
            {
                return;
            }
            ModelData.UpdateMotionFinished();
            breath.Update(ModelData.Live2DModel, Live2DForUtage.GetInstance().Settings, ModelData.MainMotionManager.isFinished(), ModelData.IsCurrentMotionIdle);
            if (engine != null && !engine.IsEndScenario)
            {
                lipSync.UpdateTextLypSyncParam(ModelData.Live2DModel, TextLipSyncSpeed);
            }
            else
            {
                lipSync.StopLipSync(ModelData.Live2DModel);
            }
        }
    }
}
