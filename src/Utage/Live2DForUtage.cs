/*
 * Scene component that sets up Live2D for the engine: on Awake it initialises the Live2D runtime,
 * registers model-related file extensions with the asset manager and hooks into the parsing and
 * graphic-object factory callbacks. Through those hooks the custom file types "Live2D" and
 * "Live2DScratch" both become AdvGraphicObjectLive2D objects under rootDir, while only "Live2D"
 * also gets its subfiles loaded with the serialized settings.
 */
using UnityEngine;
using live2d;

namespace Utage
{
    /// <summary>
    /// 宴でLive2Dを使うためのスクリプト
    /// </summary>
    [AddComponentMenu("Utage/Live2D/Live2DForUtage")]
    public class Live2DForUtage : MonoBehaviour
    {
        const string FileType = "Live2D";
        const string FileTypeScratch = "Live2DScratch";

        static Live2DForUtage instance;
        /// <summary>
        /// Caches the first instance found in a static field; when none exists it returns null and
        /// searches the scene again on the next call.
        /// </summary>
        public static Live2DForUtage GetInstance()
        {
            if (instance == null )
            {
                instance = FindObjectOfType<Live2DForUtage>();
            }
            return instance;
        }
        [SerializeField]
        Live2DSettings settings;
        public Live2DSettings Settings { get { return settings; } }

        public string rootDir = FileType;

        void Awake()
        {
            Live2D.init();
            // .json is registered as text, while .bytes, .moc and .mtn are registered as binary.
            AssetFileManager.AddAssetFileTypeExtensions(AssetFileType.Text, new string[] { ".json" });
            AssetFileManager.AddAssetFileTypeExtensions(AssetFileType.Bytes, new string[] { ".bytes" });
            AssetFileManager.AddAssetFileTypeExtensions(AssetFileType.Bytes, new string[] { ".moc" });
            AssetFileManager.AddAssetFileTypeExtensions(AssetFileType.Bytes, new string[] { ".mtn" });

            // The handlers are attached in Awake and detached in OnDestroy, so a scene loaded
            // again does not add duplicates.
            AdvGraphicObjectFactory.CallbackCreateCustom += OnCreateCustomGraphicObject;
            AdvCharacterSettingData.CallbackParseCustomFileTypeRootDir += OnParseRootDir;
            AdvTextureSettingData.CallbackParseCustomFileTypeRootDir += OnParseRootDir;

            GraphicInfoList.CallbackParseCustomFileTypeLoadSubfiles += OnParseCustomFileTypeLoadSubfiles;
        }

        void OnDestroy()
        {
            AdvGraphicObjectFactory.CallbackCreateCustom -= OnCreateCustomGraphicObject;
            AdvCharacterSettingData.CallbackParseCustomFileTypeRootDir -= OnParseRootDir;
            AdvTextureSettingData.CallbackParseCustomFileTypeRootDir -= OnParseRootDir;
            GraphicInfoList.CallbackParseCustomFileTypeLoadSubfiles -= OnParseCustomFileTypeLoadSubfiles;
        }

        /// <summary>
        /// The handlers leave the ref argument untouched for any other file type, so a value set by
        /// another handler survives.
        /// </summary>
        void OnCreateCustomGraphicObject(string fileType, ref System.Type type)
        {
            if (fileType == FileType)
            {
                type = typeof(AdvGraphicObjectLive2D);
            }
            else if (fileType == FileTypeScratch)
            {
                type = typeof(AdvGraphicObjectLive2D);
            }
        }

        void OnParseRootDir(string fileType, ref string rootDir)
        {
            if (fileType == FileType)
            {
                rootDir = this.rootDir;
            }
            else if (fileType == FileTypeScratch)
            {
                rootDir = this.rootDir;
            }
        }

        /// <summary>
        /// Only "Live2D" gets the subfile loader; "Live2DScratch" keeps whatever callback it
        /// already had.
        /// </summary>
        void OnParseCustomFileTypeLoadSubfiles(string fileType, ref AssetFileEvent onLoadSubfiles)
        {
            if (fileType == FileType)
            {
                onLoadSubfiles = OnLoadSubfiles;
            }
        }

        /// <summary>
        /// Passes the serialized settings along with the loaded file.
        /// </summary>
        void OnLoadSubfiles(AssetFile file)
        {
            Live2DModelData.AddSubFiles(Settings, file);
        }
    }
}
