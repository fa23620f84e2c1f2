using System;
using UnityEngine;

namespace Utage
{
	[Serializable]
	public class CustomLipSyncInfo
	{
		[Serializable]
		public class CustomLipSyncData
		{
			[Serializable]
			public class ParamData
			{
				public string name;
				public float value;
			}
			/// <summary>
			/// A new entry defaults to the 'あ' shape, the usual fallback key.
			/// </summary>
			public char key = 'あ';
			public CustomLipSyncData.ParamData[] paramArray;
		}
		public string modelName;
		public CustomLipSyncInfo.CustomLipSyncData[] paramArray;
		/// <summary>
		/// An exact key match is tried first and then defaultKey; the first matching entry wins
		/// when keys repeat.
		/// </summary>
		public CustomLipSyncInfo.CustomLipSyncData FindData(char key, char defaultKey)
		{
			CustomLipSyncInfo.CustomLipSyncData[] array = this.paramArray;
			// A null paramArray, for example from missing serialized data, throws here.
			for (int i = 0; i < array.Length; i++)
			{
				CustomLipSyncInfo.CustomLipSyncData result = array[i];
				if (result.key == key)
				{
					return result;
				}
			}
			CustomLipSyncInfo.CustomLipSyncData[] array2 = this.paramArray;
			for (int j = 0; j < array2.Length; j++)
			{
				CustomLipSyncInfo.CustomLipSyncData result2 = array2[j];
				if (result2.key == defaultKey)
				{
					return result2;
				}
			}
			// A null result is returned when neither key matches, and callers must handle it.
			return null;
		}
	}
}
