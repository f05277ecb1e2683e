/*
 * Loads the alliance flag options from the config's "allianceFlags" section into two static lists.
 * Layers holds one entry per flag design, each made of textured, rotated layers. Colors holds, for
 * the design at the same index, the list of color choices.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Engine;

namespace settings {

	public class AllianceFlag : SettingsReader {

        public class Layer
        {
            public string Texture;
            public float Rotation;
            public Layer(Dictionary<string, object> data)
            {
                Texture = getPossibleString(data, "Texture");
                Rotation = getPossibleFloat(data, "Rotation");
            }
        }

		public static List<List<Layer>> Layers;
		public static List<List<UnityEngine.Color>> Colors;
		
		public static void Init(Dictionary<string, object> config) {
			if (!config.ContainsKey("allianceFlags")) {
				Logger.Crash("config does not contain allianceFlags data");
			}

			Layers = new List<List<Layer>>();
			Colors = new List<List<UnityEngine.Color>>();

            var allianceFlags = (Dictionary<string, object>)config["allianceFlags"];
            
            // Each element of "layers" is a list of layer dictionaries with optional "Texture" and
            // "Rotation" keys.
            var layers = (List<object>)allianceFlags["layers"];
            foreach (var layer in layers)
            {
                var data = (List<object>)layer;
                var flag = new List<Layer>();
                foreach (var block in data)
                    flag.Add(new Layer((Dictionary<string, object>)block));
                Layers.Add(flag);
            }

            var colors = (List<object>)allianceFlags["colors"];
            foreach (var color in colors)
            {
                var data = (List<object>)color;
                var options = new List<UnityEngine.Color>();
                foreach (var block in data) {
                    var block2 = (List<object>)block;
                    float[] color2 = new float[block2.Count];
                    // Components are parsed with the invariant culture so they read the same under
                    // any locale; the array is as long as the config's number list.
                    for (int i = 0; i < block2.Count; i++) {
                        color2[i] = Convert.ToSingle(block2[i], CultureInfo.InvariantCulture);
                    }
                    options.Add(convertToColor(color2));
                }
                Colors.Add(options);
            }

			// Designs and color lists are paired by index, so both lists must have the same
			// length.
			if (Layers.Count != Colors.Count) {
				Logger.Bomb("layers and colors are different sizes");
			}
		}
	}
}
