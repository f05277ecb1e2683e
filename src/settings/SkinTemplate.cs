/*
 * Skin component that, when a mech mesh is built, can swap named parts of the model for other
 * meshes and recolor it with base and decal textures and a color template. createMesh starts
 * asynchronous loads for the replacement meshes and the textures, and all of them share one
 * SkinData record. Each load callback updates that record and then calls tryApplyTextures, which
 * waits until every mesh and texture has arrived. It then sets the colors, textures and eye flare
 * once and clears the record. Swapped-out originals are tracked by ReplacedPart components, so
 * showReplacedParts can restore them before the next skin is applied.
 */
using System.Collections.Generic;
using UnityEngine;
using world;
using utils;
using world.alliance;

namespace settings
{
    public class SkinTemplate : ComponentTemplate
    {
        public string[] Replace;                  //stores in "part from skin, part from part"
        public int[] ColorTemplateIDs;
        public Vector3 BaseColor;
        public string BaseTexture;
        public string DecalTexture;
        public string EyeFlare;

        /// <summary>
        /// Per-call state shared by the load callbacks of one createMesh call; a null Parent marks
        /// the record as finished or abandoned.
        /// </summary>
        class SkinData
        {
            /// <summary>
            /// Maps each texture name to its loaded texture; an entry stays null until its texture
            /// arrives.
            /// </summary>
            public Dictionary<string, Texture> compositionData;
            public Dictionary<string, string> ReplacementData;
            public GameObject Parent;
            public Mech Mech;
            public string AllianceInsignia;
            /// <summary>
            /// Number of replacement meshes placed so far, compared against ReplacementData.Count.
            /// </summary>
            public int MeshCount;
            public bool IsTemporary;
        }

        public SkinTemplate() : base() { }

        public override void read(Dictionary<string, object> templateData)
        {
            base.read(templateData);

            Replace = getPossibleStringArray(templateData, "Replace");
            BaseColor = getPossibleVector3(templateData, "BaseColor");
            ColorTemplateIDs = getPossibleIntArray(templateData, "ColorTemplateIDs");
            BaseTexture = getPossibleString(templateData, "BaseTexture");
            DecalTexture = getPossibleString(templateData, "DecalTexture");
            EyeFlare = getPossibleString(templateData, "EyeFlare");

            // Fallback to a single ColorTemplateID. A value of 0, which is also what a missing key
            // reads as, leaves ColorTemplateIDs null, and tryApplyTextures then sets plain white.
            if (ColorTemplateIDs == null)
            {
                int id = getPossibleInt(templateData, "ColorTemplateID");
                if (id != 0)
                {
                    ColorTemplateIDs = new[] { id };
                }
            }
        }

        public override string getModelTemplate()
        {
            return null;
        }

        public override GameObject createMesh(GameObject parent, Mech mech, bool drone, bool isTemporary,
            string allianceInsignia = null)
        {
            // Defaults to the player's alliance insignia, which only alliance-flagged color
            // templates use.
            if (allianceInsignia == null && Alliance.PlayerAlliance != null)
            {
                allianceInsignia = Alliance.PlayerAlliance.Info.Insignia;
            }

            // Drones skip all skin work and get only the base mesh.
            if (!drone)
            {
                // Undoes any earlier skin's part swaps on this parent first, so the originals are
                // back in place for the new replacements to find.
                showReplacedParts(parent);
                
                var skinData = new SkinData();
                skinData.Parent = parent;
                skinData.Mech = mech;
                skinData.IsTemporary = isTemporary;

                if (Replace != null)
                {
                    skinData.ReplacementData = new Dictionary<string, string>();
                    skinData.MeshCount = 0;
                    foreach (string s in Replace)
                    {
                        // Each entry is "replacementUrl,partName"; a repeated URL keeps only its
                        // last part name, and the MeshCount target is the deduplicated count.
                        var temp = s.Split(CommaDelimiter);
                        skinData.ReplacementData[temp[0]] = temp[1];
                    }
                    foreach (var pair in skinData.ReplacementData)
                    {
                        TemplateCache.getTemplate(new ResourceLoader.LoadData<GameObject>
                        {
                            Url = pair.Key,
                            UserData = skinData,
                            onAssetLoaded = onReplacementLoaded
                        });
                    }
                }

                // Textures are composed only for a non-zero BaseColor. Otherwise compositionData
                // stays null and tryApplyTextures returns at once, so parts are still swapped but
                // no colors or eye flare are set.
                if (BaseColor != Vector3.zero)
                {
                    //"skinning" textures are defined here and have a BaseColor attribute in the Skin component
                    skinData.compositionData = new Dictionary<string, Texture>();
                    // Null placeholders mark textures still loading; if BaseTexture and
                    // DecalTexture name the same file, one entry serves both.
                    skinData.compositionData[BaseTexture] = null;
                    skinData.compositionData[DecalTexture] = null;
                    skinData.AllianceInsignia = allianceInsignia;

                    // Loads are started from a copy, because a callback that stores its texture
                    // before the loop ends would otherwise change the dictionary being enumerated.
                    Dictionary<string, Texture> temp = new Dictionary<string, Texture>(skinData.compositionData);
                    foreach (var pair in temp)
                    {
                        TextureCache.getTexture(new ResourceLoader.LoadData<Texture>
                        {
                            Url = pair.Key,
                            UserData = skinData,
                            onAssetLoaded = onTextureLoaded
                        });
                    }
                }
            }

            return base.createMesh(parent, mech, drone, false, allianceInsignia);
        }

        void tryApplyTextures(SkinData skinData)
        {
            // Called after every load; the three checks below make it wait for all replacement
            // meshes and textures, whichever finish last, and make later calls return early once
            // the record has been cleared.
            if (skinData.compositionData == null)
            {
                return;
            }
            if (skinData.ReplacementData != null && skinData.MeshCount != skinData.ReplacementData.Count)
            {
                return;
            }
            if (!texturesLoaded(skinData))
            {
                return;
            }

            if (ColorTemplateIDs != null)
            {
                // With ColorTemplateIDs, the mech's color template sets the three shader colors
                // and both textures; without them, only _ColorBase is set, to white, and no
                // texture is assigned.
                var colorTemplate = SkinColors.Get(ColorTemplateIDs, skinData.Mech);
                skinData.Parent.SetMaterialColor("_ColorBase", colorTemplate.getBaseColor(skinData.AllianceInsignia));
                skinData.Parent.SetMaterialColor("_ColorDecalA", colorTemplate.getDecalColorA(skinData.AllianceInsignia));
                skinData.Parent.SetMaterialColor("_ColorDecalB", colorTemplate.getDecalColorB(skinData.AllianceInsignia));
                skinData.Parent.setSkinTexture("_BaseTex", skinData.compositionData[BaseTexture]);
                skinData.Parent.setSkinTexture("_DecalTex", skinData.compositionData[DecalTexture]);

            }
            else
            {
                skinData.Parent.SetMaterialColor("_ColorBase", Color.white);
            }

            if (EyeFlare != null)
            {
                MechTemplate.removeEyeFlare(skinData.Parent);
                MechTemplate.setEyeFlare(EyeFlare, skinData.Parent, -1, true, false);
            }

            // Clearing the record and nulling Parent makes any later callback for this SkinData
            // return early.
            if (skinData.ReplacementData != null)
            {
                skinData.ReplacementData.Clear();
                skinData.ReplacementData = null;
            }

            if (skinData.compositionData != null)
            {
                skinData.compositionData.Clear();
                skinData.compositionData = null;
            }
            skinData.Parent = null;
        }

        bool texturesLoaded(SkinData skinData)
        {
            foreach (var pair in skinData.compositionData)
            {
                if (pair.Value == null) return false;
            }
            return true;
        }

        void onTextureLoaded(Texture asset, object loadDataObject)
        {
            var loadData = loadDataObject as ResourceLoader.LoadData<Texture>;
            var skinData = loadData.UserData as SkinData;

            // Parent is also set to null by tryApplyTextures after a successful apply.
            if (skinData.Parent == null)
            {
                return; //we've been destroyed
            }
            
            // Url is the texture name used as the key in createMesh, so this fills that
            // placeholder.
            skinData.compositionData[loadData.Url] = asset;

            if (!texturesLoaded(skinData)) return;
            
            tryApplyTextures(skinData);
        }

        void onReplacementLoaded(GameObject asset, object loadDataObject)
        {
            var loadData = loadDataObject as ResourceLoader.LoadData<GameObject>;
            var skinData = loadData.UserData as SkinData;

            if (skinData.Parent == null)
            {
                return; //we've been destroyed
            }
            skinData.MeshCount++;

            // The loaded URL maps back to the name of the part it replaces on the parent.
            var mountPointTransform = skinData.Parent.getTransform(skinData.ReplacementData[loadData.Url]);
            if(mountPointTransform == null)
                Logger.Bomb("skin part " + skinData.ReplacementData[loadData.Url] + "not found");
            var mountPoint = mountPointTransform.GetComponent<Transform>();
            var meshInstance = Object.Instantiate(asset) as GameObject;
            meshInstance.layer = mountPoint.gameObject.layer;
            // The instance goes under the original's parent with the original's layer, local
            // position, rotation and scale, so it sits where the original was.
            meshInstance.transform.parent = mountPoint.transform.parent;
            meshInstance.transform.position = mountPoint.transform.position;
            meshInstance.transform.localPosition = mountPoint.transform.localPosition;
            meshInstance.transform.rotation = mountPoint.transform.rotation;
            meshInstance.transform.localRotation = mountPoint.transform.localRotation;
            meshInstance.transform.localScale = mountPoint.transform.localScale;
            meshInstance.setMaterial(mountPoint.gameObject.getFirstMaterial(new[] { "fx" }), new[] { "fx" });

            // ReplacedPart links the instance to the original so that showReplacedParts can undo
            // the swap.
            var replacedPart = meshInstance.AddComponent<ReplacedPart>();
            replacedPart.Part = mountPoint.gameObject;

            // A temporary skin only hides the original so that it can be restored; otherwise the
            // original is destroyed, which leaves ReplacedPart.Part null.
            if (skinData.IsTemporary) mountPoint.gameObject.SetActive(false);
            else Object.DestroyImmediate(mountPoint.gameObject);

            tryApplyTextures(skinData);
        }

        static void showReplacedParts(GameObject parent)
        {
            var replacedParts = parent.GetComponentsInChildren<ReplacedPart>();
            foreach (var part in replacedParts)
            {
                // A destroyed original compares equal to null in Unity, so swaps from
                // non-temporary skins are skipped and their replacement instances stay.
                if (part.Part == null) continue;
                // Reactivates the hidden original and then removes the replacement instance that
                // stood in for it.
                part.Part.SetActive(true);
                Object.DestroyImmediate(part.gameObject);
            }
        }
    }
}
