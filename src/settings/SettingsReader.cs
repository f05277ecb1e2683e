/*
 * Static helpers that pull typed values out of a parsed JSON object, passed as a string-keyed
 * dictionary whose values are boxed scalars, strings or List<object>. Subclasses call them while
 * filling their own fields. Most getPossible* methods return a fixed default when the key is
 * absent: null, 0, false, a zero vector, white or an empty rect. When the key is present they
 * convert or parse the stored value. Floats are converted with the invariant culture. Vectors and
 * rects are read from one comma-separated string, and arrays from JSON lists.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UI;
using UnityEngine;
using utils;
using world;
using world.alliance;
using Engine;
using Random = System.Random;

namespace settings
{
    public class SettingsReader
    {
        /// <summary>
        /// Shared separator for every comma-joined value, such as the "x,y" strings behind vectors
        /// and rects and the Replace pairs in SkinTemplate.
        /// </summary>
        protected static char[] CommaDelimiter = new char[] { ',' };

        /// <summary>
        /// Required-string variant: a missing key is reported through Logger.Crash, and the value's
        /// ToString() is returned as in getPossibleString.
        /// </summary>
        protected static string getString(Dictionary<string, object> data, string name)
        {
            if (!data.ContainsKey(name))
            {
                Logger.Crash("no field called " + name + " in json data");
            }

            return getPossibleString(data, name);
        }

        /// <summary>
        /// Returns the stored object with no conversion, or null when the key is absent.
        /// </summary>
        protected static object getPossibleObject(Dictionary<string, object> data, string name)
        {
            if (data.ContainsKey(name))
            {
                return data[name];
            }

            return null;
        }

        /// <summary>
        /// Treats the stored string as a localization key and returns Localizer.lookup's text for
        /// it; a missing key skips the lookup and yields null.
        /// </summary>
        public static string getPossibleLocale(Dictionary<string, object> data, string name)
        {
            string key = getPossibleString(data, name);
            if (key != null)
            {
                key = Localizer.lookup(key, null);
            }

            return key;
        }

        public static string getPossibleString(Dictionary<string, object> data, string name)
        {
            if (data.ContainsKey(name))
            {
                // ToString() lets any stored type through, so a stored number 5 comes back as "5".
                return data[name].ToString();
            }

            return null;
        }

        public static float getPossibleFloat(Dictionary<string, object> data, string name)
        {
            if (data.ContainsKey(name))
            {
                // Convert.ToSingle accepts boxed numbers and numeric strings; InvariantCulture
                // makes "1.5" read as one and a half whatever the device locale.
                return Convert.ToSingle(data[name], CultureInfo.InvariantCulture);
            }

            // An absent key and an explicit 0 give the same result; the overload below lets the
            // caller choose another default.
            return 0;
        }

        public static float getPossibleFloat(Dictionary<string, object> data, string name, float defaultValue)
        {
            if (data.ContainsKey(name))
            {
                return Convert.ToSingle(data[name], CultureInfo.InvariantCulture);
            }

            return defaultValue;
        }

        public static int getPossibleInt(Dictionary<string, object> data, string name)
        {
            if (data.ContainsKey(name))
            {
                // int.Parse works on the text form, so the value must print as a plain integer; a
                // stored 2.5 would not parse.
                return int.Parse(data[name].ToString());
            }

            return 0;
        }

        /// <summary>
        /// Same parsing as above, with a caller-chosen result for a missing key; SoundTemplate
        /// passes 3 for Max.
        /// </summary>
        protected static int getPossibleInt(Dictionary<string, object> data, string name, int defaultValue)
        {
            if (data.ContainsKey(name))
            {
                return int.Parse(data[name].ToString());
            }

            return defaultValue;
        }

        public static Vector2 getPossibleVector2(Dictionary<string, object> data, string name)
        {
            if (data.ContainsKey(name))
            {
                // Expects "x,y": "1.5,-2" gives (1.5, -2). Components after the second are
                // ignored, and with fewer than two, values[1] is out of range and throws.
                string[] values = data[name].ToString().Split(CommaDelimiter);
                return new Vector2(Convert.ToSingle(values[0], CultureInfo.InvariantCulture),
                    Convert.ToSingle(values[1], CultureInfo.InvariantCulture));
            }

            return Vector2.zero;
        }

        public static Vector3 getPossibleVector3(Dictionary<string, object> data, string name)
        {
            if (data.ContainsKey(name))
            {
                // Same format with three components: "0.2,0.4,1" gives (0.2, 0.4, 1). SkinColors
                // stores its RGB values this way.
                string[] values = data[name].ToString().Split(CommaDelimiter);
                return new Vector3(Convert.ToSingle(values[0], CultureInfo.InvariantCulture),
                    Convert.ToSingle(values[1], CultureInfo.InvariantCulture),
                    Convert.ToSingle(values[2], CultureInfo.InvariantCulture));
            }

            return Vector3.zero;
        }

        protected static Vector2[] getPossibleVector2Array(Dictionary<string, object> data, string name)
        {
            if (data.ContainsKey(name))
            {
                // The value must be a JSON list of "x,y" strings, one vector each; any other
                // stored type fails the cast, and an absent key gives null rather than an empty
                // array.
                var valueData = (List<object>) data[name];
                var result = new List<Vector2>(valueData.Count);
                foreach (var i in valueData)
                {
                    string[] values = i.ToString().Split(CommaDelimiter);
                    result.Add(new Vector2(Convert.ToSingle(values[0], CultureInfo.InvariantCulture),
                        Convert.ToSingle(values[1], CultureInfo.InvariantCulture)));
                }

                return result.ToArray();
            }

            return null;
        }

        protected static Vector3[] getPossibleVector3Array(Dictionary<string, object> data, string name)
        {
            if (data.ContainsKey(name))
            {
                // Three-component counterpart of the method above, with one "x,y,z" string per
                // list element.
                var valueData = (List<object>) data[name];
                var result = new List<Vector3>(valueData.Count);
                foreach (var i in valueData)
                {
                    string[] values = i.ToString().Split(CommaDelimiter);
                    result.Add(new Vector3(Convert.ToSingle(values[0], CultureInfo.InvariantCulture),
                        Convert.ToSingle(values[1], CultureInfo.InvariantCulture),
                        Convert.ToSingle(values[2], CultureInfo.InvariantCulture)));
                }

                return result.ToArray();
            }

            return null;
        }

        protected static Color convertToColor(float[] c)
        {
            // Maps 0–255 channel values to Unity's 0–1 range with full alpha: [255, 128, 0]
            // becomes (1, about 0.502, 0, 1). Only the first three entries are read, so c needs at
            // least three.
            return new Color(c[0] / 255.0f, c[1] / 255.0f, c[2] / 255.0f, 1);
        }

        protected static Color getPossibleColor(Dictionary<string, object> data, string name)
        {
            if (data.ContainsKey(name))
            {
                // The value must be a JSON list of numbers, read by getPossibleFloatArray; white
                // is returned only when the key is absent.
                var c = getPossibleFloatArray(data, name);
                return convertToColor(c);
            }

            return Color.white;
        }

        protected static Rect getPossibleRect(Dictionary<string, object> data, string name)
        {
            if (data.ContainsKey(name))
            {
                // Expects "x,y,width,height" in the argument order of Unity's Rect constructor:
                // "0,0,100,50" is a 100 by 50 rect at the origin.
                string[] values = data[name].ToString().Split(CommaDelimiter);
                return new Rect(Convert.ToSingle(values[0], CultureInfo.InvariantCulture),
                    Convert.ToSingle(values[1], CultureInfo.InvariantCulture),
                    Convert.ToSingle(values[2], CultureInfo.InvariantCulture),
                    Convert.ToSingle(values[3], CultureInfo.InvariantCulture));
            }

            return new Rect(0, 0, 0, 0);
        }

        public static int[] getPossibleResources(Dictionary<string, object> data, string name)
        {
            // Always returns exactly three entries: a missing key gives [0,0,0], [5,7] gives
            // [5,7,0] and [1,2,3,4] is cut to [1,2,3].
            int[] resources = new[] {0, 0, 0};
            var dataResources = getPossibleIntArray(data, name);
            if (dataResources != null)
            {
                var min = Math.Min(dataResources.Length, resources.Length);
                for (int i = 0; i < min; i++)
                {
                    resources[i] = dataResources[i];
                }
            }

            return resources;
        }

        public static int[] getPossibleResources(object data)
        {
            // Same three-slot normalisation for a value already fetched from the data, so it
            // accepts whatever getPossibleIntArray(object) accepts.
            int[] resources = new[] {0, 0, 0};
            var dataResources = getPossibleIntArray(data);
            if (dataResources != null)
            {
                var min = Math.Min(dataResources.Length, resources.Length);
                for (int i = 0; i < min; i++)
                {
                    resources[i] = dataResources[i];
                }
            }

            return resources;
        }

        public static int[] getPossibleIntArray(object data)
        {
            int[] values = null;

            // Matches exact runtime types, so data must not be null, because GetType is called on
            // it, and a subclass of List<object> reaches the unsupported branch.
            if (data.GetType() == typeof (List<object>))
            {
                List<object> array = (List<object>) data;
                values = new int[array.Count];

                for (int i = 0; i < array.Count; i++)
                {
                    // Each element is parsed from its text form, so boxed numbers and numeric
                    // strings both work.
                    values[i] = int.Parse(array[i].ToString());
                }
            }
            else if (data.GetType() == typeof (int[]))
            {
                var intArray = (int[]) data;
                var count = intArray.GetLength(0);
                // The result is a new array filled element by element, so the caller gets its own
                // array rather than the one passed in.
                values = new int[count];
                for (int i = 0; i < count; i++)
                {
                    values[i] = int.Parse(intArray[i].ToString());
                }
            }
            else
            {
                // Any other type is reported through Logger.Bomb, and values is left null on this
                // branch.
                Logger.Bomb("getPossibleIntArray doesn't support " + data.GetType());
            }

            return values;
        }

        public static int[] getPossibleIntArray(Dictionary<string, object> data, string name)
        {
            if (data.ContainsKey(name))
            {
                return getPossibleIntArray(data[name]);
            }

            return null;
        }

        public static string[] getPossibleStringArray(Dictionary<string, object> data, string name)
        {
            if (data.ContainsKey(name))
            {
                string[] values = null;

                var type = data[name].GetType();

                // Three shapes are accepted: a JSON list with stringified elements, a
                // List<string>, or a lone string that becomes a one-element array, so "a" and
                // ["a"] read alike.
                if (type == typeof (List<object>))
                {
                    List<object> array = (List<object>) data[name];
                    values = new string[array.Count];

                    for (int i = 0; i < array.Count; i++)
                    {
                        values[i] = array[i].ToString();
                    }
                }
                else if (type == typeof (List<string>))
                {
                    List<string> array = (List<string>) data[name];
                    values = new string[array.Count];

                    for (int i = 0; i < array.Count; i++)
                    {
                        values[i] = array[i].ToString();
                    }
                }
                else if (type == typeof (string))
                {
                    values = new[] {data[name].ToString()};
                }
                else
                {
                    Logger.Bomb("getPossibleStringArray doesn't support " + type);
                }

                return values;
            }

            return null;
        }

        public static float[] getPossibleFloatArray(Dictionary<string, object> data, string name)
        {
            if (data.ContainsKey(name))
            {
                float[] values = null;
                // Only a JSON list is supported; each element goes through invariant-culture
                // conversion, so [255, 128.5, "0"] gives 255, 128.5 and 0.
                if (data[name].GetType() == typeof (List<object>))
                {
                    List<object> array = (List<object>) data[name];
                    values = new float[array.Count];

                    for (int i = 0; i < array.Count; i++)
                    {
                        values[i] = Convert.ToSingle(array[i], CultureInfo.InvariantCulture);
                    }
                }
                else
                {
                    Logger.Bomb("getPossibleIntArray doesn't support " + data[name].GetType());
                }

                return values;
            }

            return null;
        }

        public static bool getPossibleBool(Dictionary<string, object> data, string name)
        {
            if (data.ContainsKey(name))
            {
                // bool.Parse ignores letter case, which covers a boxed JSON bool printing as
                // "True" as well as a stored "false" string.
                return bool.Parse(data[name].ToString());
            }

            return false;
        }

        protected static Vector2 getVector2(Dictionary<string, object> data, string name)
        {
            // Unlike getPossibleVector2 there is no presence check, so a missing key throws
            // KeyNotFoundException from the dictionary indexer.
            string skuff = data[name].ToString();

            string[] values = skuff.Split(CommaDelimiter);
            float x = Convert.ToSingle(values[0], CultureInfo.InvariantCulture);
            float y = Convert.ToSingle(values[1], CultureInfo.InvariantCulture);
            return new Vector2(x, y);
        }
    }
}
