/*
 * Drives the PARAM_BREATH model parameter with a slow sine wave whose amplitude fades in and out.
 * Each Update first turns breathing on or off from the breath type and the motion flags, then
 * advances the fade state machine None, FadeIn, BreaThing, FadeOut, None, and finally writes the
 * parameter. A fade that reverses partway starts from the current rate, so the amplitude never
 * jumps.
 */
using UnityEngine;
using live2d;
using live2d.framework;

namespace Utage
{
    /// <summary>
    /// 呼吸
    /// </summary>
    public class Live2DModelBreath
    {
        //呼吸
        float breath = 0f;

        //フェードイン/アウト時間
        float fadeTime = 0f;

        //フェードインアウト時のブレンド値
        float fadeRate = 0f;

        const string ParamBreath = "PARAM_BREATH";

        public enum Status
        {
            None,
            FadeIn,
            BreaThing,
            FadeOut,
        }

        /// <summary>
        /// 呼吸の状態
        /// </summary>
        Status status = Status.None;

        /// <summary>
        /// フェードを開始した時点の値
        /// </summary>
        float fadeFrom;


        /// <summary>
        /// フェードの終わりのレート
        /// </summary>
        float fadeTo;

        /// <summary>
        /// 更新
        /// </summary>
        public void Update(live2d.Live2DModelUnity model, Live2DSettings setting, bool isMotionFinished, bool isIdeleMotion)
        {
            //状態を呼吸有りか呼吸無しに設定
            switch(setting.BreathType)
            {
                case Live2DSettings.Breath.Always:
                    ChangeEnable(true);
                    break;
                case Live2DSettings.Breath.None:
                    ChangeEnable(false);
                    break;
                case Live2DSettings.Breath.MotionFinished:
                    ChangeEnable(isMotionFinished);
                    break;
                case Live2DSettings.Breath.IdleOrMotionFinished:
                    ChangeEnable(isIdeleMotion || isMotionFinished);
                    break;
            }
            //呼吸状態の更新
            switch (status)
            {
                case Status.FadeIn: UpdateFadeIn(setting.BreathFadeInTime); break;
                case Status.BreaThing: break;
                case Status.FadeOut: UpdateFadeOut(setting.BreathFadeOutTime); break;
                // A None status means breathing is fully off, so nothing is written; because
                // ChangeEnable runs first, an enable in the same frame has already moved it to
                // FadeIn.
                default: return;
            }
            //更新
            UpdateParam(model);
        }        

        void UpdateParam(live2d.Live2DModelUnity model)
        {
            if (status == Status.None)
            {
                return;
            }
            //呼吸の更新
            float t = UnityEngine.Time.time * 2f * Mathf.PI;
            // The wave repeats every 3.2345 seconds and ranges from 0 to fadeRate; for example, at
            // fadeRate 0.5 the parameter swings between 0 and 0.5.
            breath = (0.5f + 0.5f * Mathf.Sin(t / 3.2345f)) * fadeRate;
            //呼吸パラメータの設定
            model.setParamFloat(ParamBreath, breath, 1f);
        }

        //呼吸状態を変更する
        void ChangeEnable(bool isEnable)
        {
            if( isEnable)
            {//呼吸状態をオンに
                // Only the off or fading-out states start a fade-in, so a call made every frame
                // while fading in or breathing does not restart the fade timer.
                switch (status)
                {
                    case Status.None:
                    case Status.FadeOut:
                        fadeTime = 0;
                        fadeTo = 1.0f;
                        // Starting from the current rate means a fade-out stopped at 0.4 fades
                        // back in from 0.4 to 1 rather than from 0.
                        fadeFrom = fadeRate;
                        status = Status.FadeIn;
                        break;
                }
            }
            else
            {//呼吸状態をオフに
                switch (status)
                {
                    case Status.BreaThing:
                    case Status.FadeIn:
                        fadeTime = 0;
                        fadeTo = 0f;
                        fadeFrom = fadeRate;
                        status = Status.FadeOut;
                        break;
                }
            }
        }

        //フェードイン更新
        void UpdateFadeIn( float fadeInTime )
        {
            //フェードイン設定時間を経過していたら
            if (fadeTime >= fadeInTime)
            {
                //フェードインをやめる
                fadeRate = 1f;
                status = Status.BreaThing;
            }
            else
            {
                //フェードイン率を更新
                fadeRate = Mathf.Lerp(fadeFrom, fadeTo, fadeTime / fadeInTime);
            }
            // Time advances after the check, so the first frame uses fraction 0, and a zero
            // fade-in time jumps straight to full breathing without a division by zero.
            fadeTime += Time.deltaTime;
        }

        //フェードアウト更新
        void UpdateFadeOut(float fadeOutTime)
        {
            //フェード時間を経過していたら
            if (fadeTime >= fadeOutTime)
            {
                //いったんフェードアウトさせたら呼吸状態をオフに
                if (fadeRate == 0f)
                {
                    // Reaching None takes two frames past the fade time: the first forces fadeRate
                    // to 0 so the parameter is written as 0, and the next turns the status off,
                    // after which nothing is written.
                    status = Status.None;
                }
                fadeRate = 0f;
            }
            else
            {
                //フェードアウト率を更新
                fadeRate = Mathf.Lerp(fadeFrom, fadeTo, fadeTime / fadeOutTime);
            }
            fadeTime += Time.deltaTime;
        }
    }
}
