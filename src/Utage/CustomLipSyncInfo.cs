/*
 * Maps characters to sets of named model parameter values for one model, and finds the set for a
 * character with a fallback key.
 */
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
			public char key = 'あ';
			public ParamData[] paramArray;
		}
		public string modelName;
		public CustomLipSyncData[] paramArray;
		/// <summary>
		/// An exact key match wins over the fallback; returns null when neither key is present.
		/// </summary>
		public CustomLipSyncData FindData(char key, char defaultKey)
		{
			foreach (CustomLipSyncData data in this.paramArray)
			{
				if (data.key == key)
				{
					return data;
				}
			}
			foreach (CustomLipSyncData data in this.paramArray)
			{
				if (data.key == defaultKey)
				{
					return data;
				}
			}
			return null;
		}
	}
}
