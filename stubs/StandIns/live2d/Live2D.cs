/*
 * Stand-in for the Live2D Cubism 2 SDK for Unity: a model keeps the parameters, part opacities,
 * textures and base colour the game sets (there is no renderer); its draw data are the drawables
 * that its model file names (.moc text: one line "id=x0,y0,x1,y1,..." of points per drawable);
 * motions read their length from the motion file (.mtn text: "$fps=" and one line of
 * comma-separated frames per parameter); a motion queue reports finished once its motion's length
 * has passed on engine time.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

namespace live2d
{
	public class Live2D
	{
		/// <summary>Starts the SDK. The stand-in has no native library to set up.</summary>
		public static void init()
		{
		}
	}

	public class Live2DModelUnity
	{
		/// <summary>The canvas size of every model: the stand-in does not read the model file.</summary>
		const float CanvasSize = 1024f;

		readonly Dictionary<string, float> _params = new Dictionary<string, float>();
		readonly Dictionary<string, float> _partsOpacity = new Dictionary<string, float>();
		readonly Dictionary<int, Texture2D> _textures = new Dictionary<int, Texture2D>();
		readonly DrawParam _drawParam = new DrawParam();
		readonly List<KeyValuePair<string, float[]>> _drawData = new List<KeyValuePair<string, float[]>>();

		public static Live2DModelUnity loadModel(byte[] bytes)
		{
			if (bytes == null) throw new ArgumentNullException("bytes");
			var model = new Live2DModelUnity();
			foreach (var line in new UTF8Encoding(false).GetString(bytes).Split('\n'))
			{
				var eq = line.IndexOf('=');
				if (eq <= 0 || line[0] == '#') continue;
				model._drawData.Add(new KeyValuePair<string, float[]>(line.Substring(0, eq).Trim(),
					Array.ConvertAll(line.Substring(eq + 1).Split(','), v => float.Parse(v, CultureInfo.InvariantCulture))));
			}
			return model;
		}

		/// <summary>Chooses how the model is drawn; nothing is drawn here.</summary>
		public void setRenderMode(int mode)
		{
		}

		/// <summary>Chooses the layer the model is drawn on; nothing is drawn here.</summary>
		public void setLayer(int layer)
		{
		}

		public float getCanvasWidth() { return CanvasSize; }

		public float getCanvasHeight() { return CanvasSize; }

		public void setTexture(int no, Texture2D texture)
		{
			_textures[no] = texture;
		}

		/// <summary>Sets a parameter, blended with its present value by weight (1 replaces it).</summary>
		public void setParamFloat(string paramId, float value, float weight = 1f)
		{
			_params[paramId] = value * weight + getParamFloat(paramId) * (1f - weight);
		}

		public float getParamFloat(string paramId)
		{
			float value;
			return _params.TryGetValue(paramId, out value) ? value : 0f;
		}

		public void setPartsOpacity(string partsId, float opacity)
		{
			_partsOpacity[partsId] = opacity;
		}

		public DrawParam getDrawParam() { return _drawParam; }

		/// <summary>The index of a drawable; -1 when the model has none of that id.</summary>
		public int getDrawDataIndex(string drawDataId) { return _drawData.FindIndex(d => d.Key == drawDataId); }

		/// <summary>The drawable's points as x, y pairs; nothing moves them here.</summary>
		public float[] getTransformedPoints(int drawIndex) { return _drawData[drawIndex].Value; }
	}

	public class DrawParam
	{
		float _a = 1f, _r = 1f, _g = 1f, _b = 1f;

		public void setBaseColor(float alpha, float red, float green, float blue)
		{
			_a = alpha;
			_r = red;
			_g = green;
			_b = blue;
		}
	}

	public abstract class AMotion
	{
		internal int FadeInMsec, FadeOutMsec;

		public void setFadeIn(int msec) { FadeInMsec = msec; }

		public void setFadeOut(int msec) { FadeOutMsec = msec; }

		/// <summary>How long the motion plays, in seconds; negative for one that plays until it is stopped.</summary>
		internal virtual float Duration { get { return -1f; } }
	}

	public class Live2DMotion : AMotion
	{
		float _duration;

		internal override float Duration { get { return _duration; } }

		public static Live2DMotion loadMotion(byte[] bytes)
		{
			var motion = new Live2DMotion();
			float fps = 30f;
			int frames = 0;
			foreach (var raw in new UTF8Encoding(false).GetString(bytes).Split('\n'))
			{
				var line = raw.Trim();
				var eq = line.IndexOf('=');
				if (line.Length == 0 || line[0] == '#' || eq < 0) continue;
				var key = line.Substring(0, eq).Trim();
				var value = line.Substring(eq + 1).Trim();
				if (key == "$fps") fps = float.Parse(value, CultureInfo.InvariantCulture);
				else if (key == "$fadein") motion.FadeInMsec = (int)float.Parse(value, CultureInfo.InvariantCulture);
				else if (key == "$fadeout") motion.FadeOutMsec = (int)float.Parse(value, CultureInfo.InvariantCulture);
				else if (key[0] != '$') frames = Math.Max(frames, value.Split(',').Length);
			}
			motion._duration = fps > 0 ? frames / fps : 0f;
			return motion;
		}
	}

	public class MotionQueueManager
	{
		readonly List<KeyValuePair<AMotion, float>> _playing = new List<KeyValuePair<AMotion, float>>();
		int _nextId;

		/// <summary>Starts a motion in place of those playing; gives its id.</summary>
		public int startMotion(AMotion motion, bool autoDelete)
		{
			_playing.Clear();
			_playing.Add(new KeyValuePair<AMotion, float>(motion, Time.time));
			return ++_nextId;
		}

		/// <summary>True once every started motion has played for its length.</summary>
		public bool isFinished()
		{
			foreach (var entry in _playing)
				if (entry.Key.Duration < 0 || Time.time < entry.Value + entry.Key.Duration) return false;
			return true;
		}

		public void stopAllMotions()
		{
			_playing.Clear();
		}
	}
}
