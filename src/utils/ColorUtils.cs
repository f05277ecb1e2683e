/*
 * Converts between Unity colours and hue, saturation and value, with every component in 0..1. It
 * also sets a sprite's alpha by copying the colour, changing it and writing it back.
 */
using System;
using UnityEngine;

namespace utils
{
	public class ColorUtils
	{
		public static void rgb2hsv( Color c, out float h, out float s, out float v ) 
		{
			float min, max, delta;
			
			min = Mathf.Min( c.r, c.g );
			min = Mathf.Min( min, c.b );
			
			max = Mathf.Max( c.r, c.g );
			max = Mathf.Max( max, c.b );
			v = max;    

			delta = max - min;
			
			s = delta / max;
			
			// r is between yellow and magenta
			// g is between cyan and yellow
			// b is between magenta and cyan
			
			if( c.r >= max ) {
				h = ( c.g - c.b ) / delta;
			} else if( c.g >= max ) {
				h = 2f + ( c.b - c.r ) / delta;
			} else {
				h = 4f + ( c.r - c.g ) / delta;
			}
			
			h = h * 60; // Convert to degrees
			
			if( h < 0f ) h = h + 360f;
			
			h = h / 360; // Convert to [0,1]
		}

		public static Color hsv2rgb( float h, float s, float v )
		{
			Color result;
			
			h = h * 360f; // convert hue to degrees
			// A hue of exactly 1 wraps to 0, so the sector index stays in 0..5.
			if ( h >= 360f ) {
				h = 0f;
			}
			
			h /= 60;            
			
			long i = (long) h;
			float pf = h - i;
			
			float p = v * (1f - s);
			float q = v * (1f - (s * pf));
			float t = v * (1f - (s * (1f - pf)));
			
			// i is the 60-degree sector. For example, h = 0.5 becomes 180 degrees, giving i = 3
			// and pf = 0, so q = v and the colour is (v(1-s), v, v).
			switch ( i ) {
			case 0:
				result = new Color(v, t, p);
				break;
			case 1:
				result = new Color(q, v, p);
				break;
			case 2:
				result = new Color(p, v, t);
				break;
			case 3:
				result = new Color(p, q, v);
				break;
			case 4:
				result = new Color(t, p, v);
				break;
			default:
				result = new Color(v, p, q);
				break;
			}
			
			return result;
		}

		public static void setSpriteAlpha( UISprite sprite, float alpha )
		{
			Color sc = sprite.color;
			sc.a = alpha;
			sprite.color = sc;
		}
	}
}
