/*
 * Builds and encodes layered alliance flag badges for NGUI widgets. A badge is a list of slots,
 * each a pair of shape index and color index. serialize packs each pair into one integer, with the
 * shape in the high 16 bits and the color in the low bits, and deserialize reverses that.
 * CreateOnSprite places a badge object under a parent widget and scales it to the parent's width.
 * It then constructs AllianceBadge, whose constructor sets the layer, gloss and frame textures and
 * stacks their draw depths above the parent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using settings;
using utils;
using combat;
using UnityEngine;

namespace UI
{
    public class AllianceBadge
    {
        const string BADGENAME = "AllianceInsignia";

        /// <summary>
        /// Assigns depths in order, starting one above depth: each slot, then the gloss if added,
        /// then the frame on top. With depth 5, three slots and gloss, the slots get 6, 7 and 8,
        /// the gloss 9 and the frame 10; without gloss the frame gets 9.
        /// </summary>
        public AllianceBadge(Transform parent, int depth, List<List<int>> badgeData, bool addGloss)
        {
            int layerIndex = 0;
            foreach (List<int> md in badgeData)
            {
                // Slot i drives the child named Layer0 followed by i+1 (Layer01, Layer02, ...),
                // passing i as the slot and the pair as shape and color; the assignment in the
                // argument list raises depth before the call.
                setLayer(parent.gameObject, "Layer0" + (layerIndex + 1), depth = depth + 1, layerIndex, md[0], md[1]);
                layerIndex++;
            }

            UITexture tex = null;
                Transform gloss = UnityUtils.getTransform(parent.gameObject, "Gloss");
                if (addGloss)
                {
                    tex = gloss.GetComponent<UITexture>();
                    tex.depth = depth = depth + 1;
                    tex.mainTexture = TextureCache.getTexture("alliance:AllianceIcon_Gloss");
                }
                else
                {
                    // Without gloss the child is hidden and no depth is used for it.
                    gloss.gameObject.SetActive(false);
                }

            Transform frame = UnityUtils.getTransform(parent.gameObject, "Frame");
            tex = frame.GetComponent<UITexture>();
            tex.depth = depth = depth + 1;
            string insignia = "alliance:AllianceIcon_Frame_01";
            tex.mainTexture = TextureCache.getTexture(insignia);
        }

        /// <summary>
        /// Packs each pair as shape &lt;&lt; 16 | color, so shape 2 with color 5 gives 131077, and
        /// entries are joined with commas. An empty list yields an empty string.
        /// </summary>
        public static string serialize(List<List<int>> data)
        {
            string serialized = string.Empty;
            foreach (List<int> md in data)
            {
                if (serialized.Length > 0)
                {
                    serialized += ",";
                }
                int flagData = md[0] << 16 | md[1];
                serialized += flagData.ToString();

            }

            return serialized;
        }

        /// <summary>
        /// Reverses serialize, so "131077" becomes the pair {2, 5}. Null, empty or "default" input
        /// gives three all-zero slots, and any entry that is not an integer makes int.Parse throw.
        /// </summary>
        public static List<List<int>> deserialize(string data)
        {
            List<List<int>> newdata = new List<List<int>>();

            if (string.IsNullOrEmpty(data) || data == "default")
            {
                //empty flag (what we used to do)
                newdata.Add(new List<int>() { 0, 0 });
                newdata.Add(new List<int>() { 0, 0 });
                newdata.Add(new List<int>() { 0, 0 });
            }
            else
            {
                string[] md = data.Split(',');
                foreach (string s in md)
                {
                    List<int> d = new List<int>();
                    int flagData = int.Parse(s);
                    int layerIndex = flagData >> 16;
                    int colorIndex = flagData & 0xffff;
                    d.Add(layerIndex);
                    d.Add(colorIndex);
                    newdata.Add(d);
                }
            }
            return newdata;
        }

        /// <summary>
        /// Picks one random shape and color per slot in settings.AllianceFlag.Layers and returns
        /// the serialized string. Integer Random.Range excludes its upper bound, so every index
        /// lies within its table. Colors must have at least as many slots as Layers.
        /// </summary>
        public static string CreateRandom()
        {
            List<List<int>> data = new List<List<int>>();
            for (int i = 0; i < settings.AllianceFlag.Layers.Count; i++)
            {
                List<int> d = new List<int>();
                int layer = UnityEngine.Random.Range(0, settings.AllianceFlag.Layers[i].Count);
                d.Add(layer);
                int color = UnityEngine.Random.Range(0, settings.AllianceFlag.Colors[i].Count);
                d.Add(color);
                data.Add(d);
            }
            return serialize(data);
        }

        /// <summary>
        /// Shows or hides an existing badge child under trans; does nothing when none exists.
        /// </summary>
        public static void showBadge(Transform trans, bool active)
        {
            Transform badge = utils.UnityUtils.getTransform(trans.gameObject, BADGENAME);
            if (badge != null)
            {
                badge.gameObject.SetActive(active);
            }
        }

        /// <summary>
        /// Builds a glossed badge, then resets its placement: the later localPosition replaces the
        /// zero world position, and localScale one replaces the width-based scale that
        /// CreateOnSprite applied.
        /// </summary>
        public static void CreateForPopup(Transform trans, string insignia)
        {
            //alliance insignia
            GameObject obj = CreateOnSprite(trans.gameObject, insignia, true);

            obj.transform.position = UnityEngine.Vector3.zero;
            obj.transform.localPosition = new UnityEngine.Vector3(0, 0, -200);
            obj.transform.localScale = UnityEngine.Vector3.one;

        }

        public static GameObject CreateOnSprite(GameObject parent, string insignia, bool addGloss)
        {
            return CreateOnSprite(parent, deserialize(insignia), addGloss);
        }

        public static List<Color> GetColors(string insignia)
        {
            return GetColors(deserialize(insignia));
        }

        /// <summary>
        /// Takes each slot's color from the color table at that slot's position, using the pair's
        /// second value. Unlike getColor it does not clamp, so an out-of-range index throws.
        /// </summary>
        public static List<Color> GetColors(List<List<int>> badgeData)
        {

            List<Color> colors = new List<Color>();
            int layerIndex = 0;
            foreach (List<int> md in badgeData)
            {
                Color color = settings.AllianceFlag.Colors[layerIndex][md[1]];
                colors.Add(color);
                layerIndex++;
            }

            return colors;
        }

        /// <summary>
        /// Reads width and depth from the parent's UISprite, or else its UIWidget, and reuses an
        /// existing badge child or creates one from the Alliance Badge prefab. It scales the badge
        /// so Layer01 spans the parent: a 64-wide parent and a 128-wide Layer01 give 0.5.
        /// </summary>
        public static GameObject CreateOnSprite(GameObject parent, List<List<int>> badgeData, bool addGloss)
        {
            float parentWidth = 0;
            int parentDepth = 0;
            UISprite sprite = parent.GetComponent<UISprite>();
            if (sprite != null)
            {
                parentWidth = sprite.width;
                parentDepth = sprite.depth;
            }
            else
            {
                UIWidget widget = parent.GetComponent<UIWidget>();
                parentWidth = widget.width;
                parentDepth = widget.depth;
            }
            Transform flag = utils.UnityUtils.getTransform(parent, BADGENAME);
            GameObject flagObj;
            if (flag == null)
            {
                flagObj = utils.NGUIUtils.Create("UI/Game/Alliance Badge", 1);

                flagObj.name = BADGENAME;
            }
            else
            {
                flagObj = flag.gameObject;
            }
            utils.UnityUtils.SetLayer(flagObj, utils.NGUIUtils.LAYER_UI);

            flagObj.transform.parent = parent.transform;
            flagObj.transform.localPosition = Vector3.zero;

            flag = utils.UnityUtils.getTransform(flagObj, "Layer01"); //we want the size of the layer01 widget, not the gloss

            UITexture tex = flag.GetComponent<UITexture>();
            float scale = parentWidth / tex.width;
            flagObj.transform.localScale = Vector3.one * scale;

            new AllianceBadge(flagObj.transform, parentDepth, badgeData, addGloss);

            return flagObj;
        }

        /// <summary>
        /// layer is the slot position and selects both the shape table and the color table;
        /// layerIndex picks the shape and colorIndex the color. The shape supplies the texture and
        /// a Z rotation in degrees.
        /// </summary>
        private void setLayer(GameObject obj, string layerName, int depth, int layer, int layerIndex, int colorIndex)
        {
            settings.AllianceFlag.Layer l = getLayer(layer, layerIndex);
            Color c = getColor(layer, colorIndex);

            Transform layerTransform = utils.UnityUtils.getTransform(obj, layerName);
            UITexture tex = layerTransform.GetComponent<UITexture>();

            tex.transform.localRotation = Quaternion.Euler(0, 0, l.Rotation);
            tex.depth = depth;
            tex.mainTexture = TextureCache.getTexture(l.Texture);
            tex.color = c;
        }

        /// <summary>
        /// Falls back to 0 when the slot or the shape index is at or above its table's count, so
        /// the first shape shows instead of an exception; with five shapes, index 7 gives shape 0.
        /// </summary>
        settings.AllianceFlag.Layer getLayer(int layer, int index)
        {
            if (layer >= settings.AllianceFlag.Layers.Count)
            {
                layer = 0;
            }

            if (index >= settings.AllianceFlag.Layers[layer].Count)
            {
                index = 0;
            }

            return settings.AllianceFlag.Layers[layer][index];
        }

        /// <summary>
        /// Same fallback as getLayer, applied to the color tables.
        /// </summary>
        Color getColor(int layer, int index)
        {
            if (layer >= settings.AllianceFlag.Colors.Count)
            {
                layer = 0;
            }

            if (index >= settings.AllianceFlag.Colors[layer].Count)
            {
                index = 0;
            }

            return settings.AllianceFlag.Colors[layer][index];
        }
    }
}
