/*
 * Builds a colour matrix from hue, saturation and lightness by chaining rotations, scales and
 * translations onto one matrix. The hue turns colours around the normalised grey axis.
 */
using UnityEngine;
using System;

using live2d;
using live2d.framework;

namespace live2d.framework
{
	public class L2DColorConvertUtil
	{
		public L2DColorConvertUtil(){}


		public static L2DMatrix44 CreateHslMatrix(float hue ,float sat, float light)
		{
			L2DMatrix44 mat             = new L2DMatrix44();

			Vector3  axis_RGB           = new Vector3(1,1,1);
			Vector3  axis_Red           = new Vector3(1,0,0);
			axis_RGB .Normalize();


			mat.multRotate( hue , axis_RGB );

			    //================================
			    // Matrix calc Sat / Light
			    //================================
			    Vector3 ort         = Vector3.Cross(axis_RGB , axis_Red );
			    ort.Normalize();

			   // Vector3.Angle gives degrees, which are turned into radians here and back into
			   // degrees for multRotate.
			   float  rad  = -Vector3.Angle( axis_RGB , axis_Red ) / 180 * Mathf.PI;

			   float  val ;
			    // sat and light are percentages, so 0.01f maps 20 to 0.2: a positive sat scales the
			    // colour away from grey, a negative one towards it.
			    if ( sat > 0 )	val= ( 1.0f + 0.01f * sat);
			    else			val= ( 1.0f + 0.01f * sat) ;

			    // Rotating, scaling y and z, then rotating back applies the saturation scale in a
			    // frame tilted by the angle between the grey and red axes.
			    mat.multRotate( rad * 180 / Mathf.PI , ort );
			    mat.multScale(1, val , val );
			    mat.multRotate(-rad *180 / Mathf.PI , ort );

			const float c_mx        = 0.01f;
			float       lt          = light * c_mx;

			// For light 30, val is 0.7 and the scale is taken about a shifted centre. For light
			// -40, val is 0.6, scaled about the origin.
			if(lt > 0)
			{
			    val = ( 1 - lt );
			    mat.multTranslate(1, 1, 1);
			    mat.multScale(val,val,val);
			    mat.multTranslate(-1, -1, -1);
			}else{
			    val = ( 1 + lt );
			    mat.multScale(val,val,val);
			}

			return mat;
		}
	}
}
