/*
 * Loads numbered skin color templates from the "skinColors" config section into a static table and
 * hands them out by id. Init must run before Get, because Get reads the table that Init creates.
 * Each Template holds a fixed base color and two decal colors. When the template is flagged as
 * alliance-colored and an insignia is supplied, those three colors come from the alliance badge
 * instead.
 */
using System.Collections.Generic;
using UnityEngine;
using UI;
using world.alliance;
using world;

namespace settings
{
    public class SkinColors : SettingsReader
    {
        static Dictionary<int, Template> m_templates;

        public static void Init(Dictionary<string, object> config)
        {
            // Each Init call replaces the table rather than merging into it; keys are parsed as
            // ints, so two keys that parse to the same number, such as "1" and "01", make Add
            // throw.
            m_templates = new Dictionary<int, Template>();
            if (config.ContainsKey("skinColors"))
            {
                var colors = (Dictionary<string, object>) config["skinColors"];
                if (colors != null)
                {
                    foreach (string key in colors.Keys)
                    {
                        m_templates.Add(int.Parse(key), new Template((Dictionary<string, object>) colors[key]));
                    }
                }
            }
        }

        public class Template
        {
            public string Name;
            public string Desc;
            /// <summary>
            /// The RGB values are stored as Vector3 and used directly as 0–1 channels with alpha 1,
            /// unlike SettingsReader.convertToColor, which divides by 255.
            /// </summary>
            Vector3 BaseColor;
            Vector3 DecalColorA;
            Vector3 DecalColorB;
            bool AllianceColor;

            public Template(Dictionary<string, object> config)
            {
                Name = getPossibleString(config, "Name");
                Desc = getPossibleString(config, "Desc");
                BaseColor = getPossibleVector3(config, "BaseColor");
                DecalColorA = getPossibleVector3(config, "DecalColorA");
                DecalColorB = getPossibleVector3(config, "DecalColorB");
                AllianceColor = getPossibleBool(config, "AllianceColor");
            }

            public bool isAlliance()
            {
                return AllianceColor;
            }

            public Color getBaseColor(string allianceInsignia)
            {
                // A null insignia falls back to the fixed color even for alliance-flagged
                // templates.
                if (isAllianceColor(allianceInsignia))
                {
                    return allianceColor(allianceInsignia, 0);
                }
                return new Color(BaseColor.x, BaseColor.y, BaseColor.z);
            }

            public Color getDecalColorA(string allianceInsignia)
            {
                if (isAllianceColor(allianceInsignia))
                {
                    return allianceColor(allianceInsignia, 1);
                }

                return new Color(DecalColorA.x, DecalColorA.y, DecalColorA.z);
            }

            public Color getDecalColorB(string allianceInsignia)
            {
                if (isAllianceColor(allianceInsignia))
                {
                    return allianceColor(allianceInsignia, 2);
                }

                return new Color(DecalColorB.x, DecalColorB.y, DecalColorB.z);
            }

            private Color allianceColor(string insigniaData, int index)
            {
                var insignia = insigniaData;
                // Badge colors map by index: 0 is the base color, 1 is decal A and 2 is decal B.
                var colors = AllianceBadge.GetColors(insignia);
                return colors[index];
            }

            private bool isAllianceColor(string allianceInsignia)
            {
                return AllianceColor && allianceInsignia != null;
            }
        }

        public static Template Get(int[] ids, Mech mech)
        {
            // With a mech and several ids, the mech's template index picks one by modulo: ids [4,
            // 9, 12] and index 7 give 7 % 3 = 1, so template 9. Otherwise ids[0] is used, so ids
            // needs at least one entry.
            if (mech != null)
            {
                var numIds = ids.Length;
                if (numIds > 1)
                {
                    var index = mech.getTemplateIndex();
                    index %= numIds;
                    return Get(ids[index]);
                }
            }

            return Get(ids[0]);
        }

        public static Template Get(int id)
        {
            if (m_templates.ContainsKey(id))
            {
                return m_templates[id];
            }
            // An unknown id is reported through Logger.Crash, and template 1 is returned in its
            // place.
            Logger.Crash("Index " + id + " SkinColorTemplate not found!");
            return m_templates[1];
        }
    }
}
