/*
 * Sets mouth parameters for lip sync from voice volume, from a timed oscillation during text, or
 * from per-vowel parameter sets chosen by the current character. Every update marks the sync as
 * active, and StopLipSync then eases the open-mouth parameter from the last lip-sync value toward
 * the model's current value.
 */
using live2d;
using UnityEngine;

namespace Utage
{
    /// <summary>
    /// 口パクLive2Dモデル用サブコンポーネント
    /// </summary>
    public class Live2DModelLipSync
    {
        const string ParamMouthOpenY = "PARAM_MOUTH_OPEN_Y";

        //前回の口の開き具合
        float lastParam = 0;

        //前回のボリューム
        float lastVolume;

        bool isComplete = true;
        internal void StopLipSync(live2d.Live2DModelUnity live2DModel)
        {
            if (!isComplete)
            {
                float param = live2DModel.getParamFloat(ParamMouthOpenY);
                // Asks for a value three quarters of the way back toward the last lip-sync value;
                // for example, last 0.8 and current 0 give 0.6, so each call narrows the gap.
                live2DModel.setParamFloat(ParamMouthOpenY, (lastParam * 3f + param) / 4f, 0.8f);
                lastParam = live2DModel.getParamFloat(ParamMouthOpenY);
                // Easing stops once a call moves the value by less than 0.01, and stays off until
                // an update sets isComplete false again.
                if (System.Math.Abs(lastParam - param) < 0.01f)
                {
                    isComplete = true;
                }
            }
        }

        internal void UpdateVoiceLipSyncParam(live2d.Live2DModelUnity live2DModel, float volume, bool isSmoothing)
        {
            live2DModel.setParamFloat(ParamMouthOpenY, CalcVoiceLipSyncValue(volume, isSmoothing), 0.8f);
            lastParam = live2DModel.getParamFloat(ParamMouthOpenY);
            isComplete = false;
        }

        internal void UpdateTextLypSyncParam(live2d.Live2DModelUnity live2DModel,float textLipSyncSpeed)
        {
            live2DModel.setParamFloat(ParamMouthOpenY, CalcTextLipSyncValue(textLipSyncSpeed), 0.8f);
            lastParam = live2DModel.getParamFloat(ParamMouthOpenY);
            isComplete = false;
        }

        internal void UpdateTextCustomLypSyncParam(live2d.Live2DModelUnity live2DModel, char word, CustomLipSyncInfo info, float textLipSyncSpeed)
        {
            float value = CalcTextLipSyncValue(textLipSyncSpeed);
            value = 1;
            char boin = ToBoin(word);
            CustomLipSyncInfo.CustomLipSyncData data = info.FindData(boin, 'あ');
            foreach (var param in data.paramArray)
            {
                live2DModel.setParamFloat(param.name, param.value*value, 0.8f);
            }
            isComplete = false;
        }

        /// <summary>
        /// 口パクに用いる母音情報のデータ
        /// </summary>
        private class BoinData
        {
            public char boin;
            public string words;
            public BoinData(char boin, string words)
            {
                this.boin = boin;
                this.words = words;
            }
        }

        /// <summary>
        /// 口パクに用いる母音情報のデータリスト
        /// </summary>
        BoinData[] boinDataList = new BoinData[]
        {
            new BoinData('あ',"あかさたなはまやらわ"),
            new BoinData('い',"いきしちにひみり"),
            new BoinData('う',"うくすつぬふむゆる"),
            new BoinData('え',"えけせてねへめれ"),
            new BoinData('お',"おこそとのほもよろを"),
            new BoinData('ん',"ん\u3000 "),
        };

        /// <summary>
        /// Rows are searched in order; characters found in no row, such as voiced kana, katakana or
        /// punctuation, map to 'あ', while full-width and ASCII spaces map to 'ん'.
        /// </summary>
        char ToBoin(char word)
        {
            foreach (var data in boinDataList)
            {
                if (data.words.IndexOf(word) >= 0)
                {
                    return data.boin;
                }
            }
            return 'あ';
        }


        /// <summary>
        /// 口パクパラメータを計算
        /// </summary>
        /// <returns>口パク用のパラメータ</returns>
        float CalcVoiceLipSyncValue(float currentVolume, bool isSmoothing)
        {
            //ここは感覚で調整
            float per = 0;
            // How much of the old value is kept depends on the change: under 0.2 keeps 90% (0.5 to
            // 0.6 gives 0.51), a drop over 0.2 keeps 70% (0.8 to 0.2 gives 0.62), otherwise 20%
            // (0.2 to 0.8 gives 0.68).
            if (isSmoothing)
            {
                if(Mathf.Abs(lastVolume - currentVolume) < 0.2f)
                {
                    per = lastVolume * 0.9f + currentVolume * 0.1f;
                }
                else if (lastVolume - currentVolume > 0.2f)
                {
                    per = lastVolume * 0.7f + currentVolume * 0.3f;
                }
                else
                {
                    per = lastVolume * 0.2f + currentVolume * 0.8f;
                }
                
            }
            else
            {
                per = currentVolume;
            }
            lastVolume = per;
            
            return per;
        }

        float CalcTextLipSyncValue(float textLipSyncSpeed)
        {
            // x runs from 0 to 1 and back, and sin(x·π) peaks each time x passes 0.5, so the mouth
            // opens once every 1/speed seconds.
            float x = Mathf.PingPong(Time.time * textLipSyncSpeed, 1.0f);
            return Mathf.Sin(x * Mathf.PI);
        }
    }
}
