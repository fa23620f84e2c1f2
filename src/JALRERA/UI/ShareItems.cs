/*
 * The share part of a dialog: the text and the image URL to share, and the handler told whether
 * a share succeeded and where it went.
 */
using System;
using UnityEngine;

namespace JALRERA.UI
{
    public class ShareItems : MonoBehaviour
    {
        /// <summary> シェア完了/キャンセル時の処理 </summary>
        public Action<bool, ShareType> ShareCompletion { get; set; }

        public string ShareText { get; set; }

        public string ShareTextureURL { get; set; }
    }
}
