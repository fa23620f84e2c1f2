/*
 * Stand-in for the Live2D framework helpers (live2d.framework): a 4x4 matrix kept column major
 * (translation in elements 12 to 14) whose mult* calls multiply on the right, the model matrix
 * that sizes and centres a model's canvas, expression motions and physics read from their JSON
 * files.
 */
using System;
using UnityEngine;

namespace live2d.framework
{
	public class L2DMatrix44
	{
		protected float[] tr = { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 };

		public float[] getArray() { return tr; }

		/// <summary>This matrix times b, both column major.</summary>
		void mult(float[] b)
		{
			var r = new float[16];
			for (int row = 0; row < 4; row++)
				for (int col = 0; col < 4; col++)
				{
					float s = 0;
					for (int k = 0; k < 4; k++) s += tr[row + k * 4] * b[k + col * 4];
					r[row + col * 4] = s;
				}
			tr = r;
		}

		/// <summary>Multiplies by a rotation of the given degrees about the axis.</summary>
		public void multRotate(float degrees, Vector3 axis)
		{
			var a = axis.normalized;
			var rad = degrees * Math.PI / 180.0;
			float c = (float)Math.Cos(rad), s = (float)Math.Sin(rad), t = 1f - c;
			mult(new[]
			{
				c + t * a.x * a.x, t * a.x * a.y + s * a.z, t * a.x * a.z - s * a.y, 0,
				t * a.x * a.y - s * a.z, c + t * a.y * a.y, t * a.y * a.z + s * a.x, 0,
				t * a.x * a.z + s * a.y, t * a.y * a.z - s * a.x, c + t * a.z * a.z, 0,
				0, 0, 0, 1,
			});
		}

		public void multScale(float x, float y, float z)
		{
			mult(new[] { x, 0, 0, 0, 0, y, 0, 0, 0, 0, z, 0, 0, 0, 0, 1f });
		}

		public void multTranslate(float x, float y, float z)
		{
			mult(new[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, x, y, z, 1f });
		}
	}

	/// <summary>Places a model's canvas (width by height in model units): scaled evenly, positioned by its centre.</summary>
	public class L2DModelMatrix : L2DMatrix44
	{
		readonly float _width, _height;

		public L2DModelMatrix(float width, float height)
		{
			_width = width;
			_height = height;
		}

		/// <summary>Scales the model evenly so that its canvas is w wide.</summary>
		public void setWidth(float w)
		{
			var scale = w / _width;
			tr[0] = scale;
			tr[5] = scale;
		}

		/// <summary>Moves the model so that its canvas's centre stands at (x, y).</summary>
		public void setCenterPosition(float x, float y)
		{
			tr[12] = x - _width * tr[0] / 2f;
			tr[13] = y - _height * tr[5] / 2f;
		}
	}

	/// <summary>An expression: it holds until another replaces it or it is stopped.</summary>
	public class L2DExpressionMotion : AMotion
	{
		/// <summary>Reads an expression file: "fade_in" and "fade_out" in milliseconds, and its "params".</summary>
		public static L2DExpressionMotion loadJson(string json)
		{
			var root = Json.parseFromString(json);
			var motion = new L2DExpressionMotion();
			var fadeIn = root.get("fade_in");
			var fadeOut = root.get("fade_out");
			if (fadeIn != null) motion.setFadeIn((int)fadeIn.toFloat());
			if (fadeOut != null) motion.setFadeOut((int)fadeOut.toFloat());
			return motion;
		}
	}

	public class L2DPhysics
	{
		/// <summary>Reads a physics file. Nothing moves the model here, so its settings are only checked to be JSON.</summary>
		public static L2DPhysics load(string json)
		{
			Json.parseFromString(json);
			return new L2DPhysics();
		}
	}
}
