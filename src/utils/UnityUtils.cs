using UnityEngine;
using utils;
using System;
using Platform;
using rendering;
using System.Collections.Generic;

namespace utils
{
    /// <summary>
    /// Scene initializer
    /// </summary>
    public static class UnityUtils
    {
        /// <summary>
        /// Build mode mode string identifier
        /// </summary>
        public const string              MODE_BUILD = "Build";

        /// <summary>
        /// Pristine mode mode string identifier
        /// </summary>
        public const string              MODE_PRISTINE = "Pristine";

        /// <summary>
        /// Destroyed mode mode string identifier
        /// </summary>
        public const string              MODE_DESTROYED = "Destroyed";

        public const int XP_ICON = -20;

        /// <summary>
        /// Sets up persistant services
        /// </summary>
        public static void SceneInit()
        {
            // Replacing the state drops any pause count in effect, so camera settings saved by an
            // earlier pause are not restored by this object.
            m_state = new State();
        }

        /// <summary>
        /// Disposes of the pervasive services
        /// </summary>
        public static void SceneDispose()
        {
            m_state = null;
        }

        static private System.Random m_random = new System.Random();

        /// <summary>
        /// What is the random range (inclusive) between min and max
        /// </summary>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <returns></returns>
        public static float GetRandomRange(float min, float max)
        {
            float range = max - min;
            // NextDouble is below 1, so results fall in min up to but not including max; min 2,
            // max 5 and a draw of 0.5 give 3.5.
            return ((range * (float)m_random.NextDouble()) + min);
        }

        /// <summary>
        /// Gets the root transform
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static Transform getRoot(GameObject obj)
        {
            // The whole hierarchy is searched for ROOT before Root is tried, so a deep ROOT wins
            // over a shallow Root.
            Transform root = getTransform(obj, "ROOT");

            // Support other spelling
            if (root == null)
                root = getTransform(obj, "Root");

            return root;
        }

        /// <summary>
        /// Set the LUT properties on a given gameobject to a given index
        /// </summary>
        /// <param name="gameObject"></param>
        /// <param name="index"></param>
        public static void SetLUT(GameObject gameObject, int index)
        {
            SetLUT(gameObject, index, 1.0f);
        }

        /// <summary>
        /// Set the LUT properties on a given gameobject to a given index
        /// </summary>
        /// <param name="gameObject"></param>
        /// <param name="index"></param>
        public static void SetLUT(GameObject gameobject, int index, float intensity)
        {
            // Only objects tagged lut are changed, but children of every object are still visited.
            if (gameobject.tag == "lut")
            {
                // Half is added to the index, so index 3 is written as 3.5.
                gameobject.renderer.material.SetFloat("_LUTIndex", index + 0.5f);
                gameobject.renderer.material.SetFloat("_Intensity", intensity);
            }

            foreach (Transform t in gameobject.transform)
                SetLUT(t.gameObject, index, intensity);
        }

        /// <summary>
        /// Set the LUT properties directly on a given gameobject. The gameobject is assumed to be a QUAD only (no hierarchy)
        /// </summary>
        /// <param name="gameobject"></param>
        /// <param name="index"></param>
        public static void SetLUTOnMesh(GameObject gameobject, int index, float intensity = 1f, float temporalOffset = 0f)
        {
            gameobject.renderer.material.SetFloat("_LUTIndex", index + 0.5f);
            gameobject.renderer.material.SetFloat("_Intensity", intensity);
            gameobject.renderer.material.SetFloat("_TemporalOffset", temporalOffset);
        }

        /// <summary>
        /// Sets the layer for all objects, including child objects
        /// </summary>
        /// <param name="objs"></param>
        /// <param name="layer"></param>
        public static void SetLayer(List<GameObject> objs, int layer)
        {
            foreach (GameObject obj in objs)
                SetLayer(obj, layer);
        }

        /// <summary>
        /// Sets the layer for an objects, including child objects
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="layer"></param>
        public static void SetLayer(this GameObject obj, int layer)
        {
            obj.layer = layer;
            foreach (Transform t in obj.transform)
                SetLayer(t.gameObject, layer);
        }

        /// <summary>
        /// Set Tags for an objects, including child objects
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="tagString"></param>
        public static void SetTag(GameObject obj, string tagString)
        {
            obj.tag = tagString;
            foreach (Transform t in obj.transform)
                SetTag(t.gameObject, tagString);
        }

        /// <summary>
        /// Sets the mode on an object
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="mode"></param>
        public static void setMode(this GameObject obj, string name)
        {
            // Only the child whose name equals the mode stays active; fx-tagged children keep
            // their state.
            foreach (Transform trans in obj.transform)
            {
                // Don't mess with FX
                if (trans.gameObject.tag != "fx")
                    trans.gameObject.SetActive(trans.name == name);
            }

            // Build mode has an additional requirement
            // Needs to instantiate a mode up
            if (name == MODE_BUILD)
            {
                Transform trans = getTransform(obj, MODE_BUILD);
                if (trans.childCount == 0)
                {
                    // Only instantiated when Build has no children, so entering Build mode again
                    // does not stack copies. A descendant named Build must exist or trans is null.
                    UnityEngine.Object template = TemplateCache.getTemplate("structures:Build/BuildUp_3x3_Prefab");
                    GameObject copy     = (GameObject)GameObject.Instantiate(template);

                    copy.transform.parent           = trans;
                    copy.transform.position         = Vector3.zero;
                    copy.transform.rotation         = Quaternion.identity;
                    copy.transform.localPosition    = Vector3.zero;
                    copy.transform.localRotation    = Quaternion.identity;
                }
            }
        }

        /// <summary>
        /// Is the given matrix equal to another matrix
        /// </summary>
        /// <param name="mtxA"></param>
        /// <param name="mtxB"></param>
        /// <returns></returns>
        public static bool IsMatrixEqual(Matrix4x4 mtxA, Matrix4x4 mtxB)
        {
            // Exact float comparison, so values that differ only by rounding are unequal, and NaN
            // never matches.
            if (mtxA[0] != mtxB[0]) return false;
            if (mtxA[1] != mtxB[1]) return false;
            if (mtxA[2] != mtxB[2]) return false;
            if (mtxA[3] != mtxB[3]) return false;
            if (mtxA[4] != mtxB[4]) return false;
            if (mtxA[5] != mtxB[5]) return false;
            if (mtxA[6] != mtxB[6]) return false;
            if (mtxA[7] != mtxB[7]) return false;
            if (mtxA[8] != mtxB[8]) return false;
            if (mtxA[9] != mtxB[9]) return false;
            if (mtxA[10] != mtxB[10]) return false;
            if (mtxA[11] != mtxB[11]) return false;
            if (mtxA[12] != mtxB[12]) return false;
            if (mtxA[13] != mtxB[13]) return false;
            if (mtxA[14] != mtxB[14]) return false;
            if (mtxA[15] != mtxB[15]) return false;

            return true;
        }

        /// <summary>
        /// Gets the screen coordinates of an object given a source camera and adjusts for aspect ratio and pillar boxing
        /// </summary>
        /// <param name="position"></param>
        /// <param name="sourceCamera"></param>
        /// <param name="screenAspect"></param>
        /// <returns></returns>
        public static Vector3 ProjectToScreen(Vector3 position, Camera sourceCamera, float screenAspect)
        {
            Vector3 pt = sourceCamera.WorldToViewportPoint(position);
            // Maps viewport 0..1 to -1..1 on every axis, including z, which becomes twice the
            // camera distance minus one. The viewport centre maps to 0.
            pt = pt * 2.0f - Vector3.one;
            // Scales x by the camera's aspect, so with aspect 1.5 the right edge lands at 1.5
            // rather than 1.
            pt.x *= sourceCamera.aspect;
            // Shifts x by the camera rect's left offset in screen units to account for a
            // pillar-boxed viewport.
            pt.x += sourceCamera.rect.x * screenAspect;
            return pt;
        }

        /// <summary>
        /// Check to see if child bears the same relationship
        /// </summary>
        /// <param name="child"></param>
        /// <param name="parent"></param>
        /// <returns></returns>
        public static bool isParent(Transform child, Transform parent)
        {
            if (child == null)
                return false;

            // Walks up through every ancestor, not only the direct parent. A null parent matches
            // any child that is not null, because the root's parent is null.
            if (child.parent == parent)
                return true;

            return isParent(child.parent, parent);
        }

        /// <summary>
        /// Find the matching transform as defined by the name
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static Transform getTransform(this GameObject obj, string name)
        {
            return getTransform(obj, name, false);
        }

        /// <summary>
        /// Find the matching transform as defined by the name and whether it's active
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static Transform getTransform(GameObject obj, string name, bool activeOnly)
        {
            // First try and find all direct childern that match
            foreach (Transform trans in obj.transform)
            {
                if (trans.name == name)
                {
                    if (!activeOnly)
                        return trans;

                    // activeInHierarchy is false if the child or any parent is inactive.
                    if (trans.gameObject.activeInHierarchy)
                        return trans;
                }
            }

            // Second, if not, then search all child objects
            foreach (Transform trans in obj.transform)
            {
                Transform found = getTransform(trans.gameObject, name, activeOnly);
                if (found != null)
                    return found;
            }

            // None found
            return null;
        }

        /// <summary>
        /// Find the first instance of an object that contains the name
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static Transform getTransformContainsName(GameObject obj, string name)
        {
            return getTransformContainsName(obj, name, false);
        }

        /// <summary>
        /// Find the first instance of an object that contains the name and whether it's active
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static Transform getTransformContainsName(GameObject obj, string name, bool activeOnly)
        {
            // First try and find all direct childern that match
            foreach (Transform trans in obj.transform)
            {
                if (trans.name.Contains(name))
                {
                    if (!activeOnly)
                        return trans;

                    if (trans.gameObject.activeInHierarchy)
                        return trans;
                }
            }

            // Second, if not, then search all child objects
            foreach (Transform trans in obj.transform)
            {
                Transform found = getTransformContainsName(trans.gameObject, name, activeOnly);
                if (found != null)
                    return found;
            }

            // None found
            return null;
        }

        /// <summary>
        /// Find all transforms that contain the given substring in their names.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="name"></param>
        public static void getAllTransformsContainingName(Transform obj, string substring, ref List<Transform> list)
        {
            // Unlike getTransforms, the starting object itself is tested and can be added.
            if (obj.name.Contains(substring))
                list.Add(obj);

            foreach (Transform trans in obj.transform)
                getAllTransformsContainingName(trans, substring, ref list);
        }

        /// <summary>
        /// Find all transforms that start with the given strings in their names .
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="name"></param>
        public static void getTransforms(GameObject obj, string name, List<Transform> list)
        {
            // The starting object itself is never added; only descendants are.
            foreach (Transform trans in obj.transform)
            {
                if (trans.name.StartsWith(name))
                    list.Add(trans);

                getTransforms(trans.gameObject, name, list);
            }
        }

        /// <summary>
        /// Restore an object color to default (without affecting lookup texture)
        /// </summary>
        /// <param name="obj"></param>
        public static void restoreColor(GameObject obj)
        {
            if (obj.renderer)
                obj.renderer.material.SetColor("_Color", obj.renderer.sharedMaterial.color);

            foreach (Transform trans in obj.transform)
                restoreColor(trans.gameObject);
        }

        /// <summary>
        /// Gets all materials from a given game object, but ignores all tags except those supplied.
        /// </summary>
        /// <param name="go"></param>
        /// <param name="matList"></param>
        /// <param name="tagExceptions"></param>
        public static void GetAllMaterials(GameObject go, ref List<Material> matList, params string[] tagExceptions)
        {
            // Query for the components
            if (go.renderer != null && Array.IndexOf(tagExceptions, go.tag) >= 0)
                matList.Add(go.renderer.material);

            // Iterate for children
            foreach (Transform trans in go.transform)
                GetAllMaterials(trans.gameObject, ref matList, tagExceptions);
        }

        /// <summary>
        /// Set an objects color
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="color"></param>
        public static void setColor(GameObject obj, Color color)
        {
            setColor(obj, color, null);
        }

        /// <summary>
        /// Set an objects color excluding for certain tags and names
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="color"></param>
        /// <param name="ignoreTag"></param>
        public static void setColor(GameObject obj, Color color, string ignoreTag)
        {
            if (obj == null)
                return;

            if (obj.renderer)
            {
                // A null ignoreTag colours every renderer. Reading renderer.material gives each
                // renderer its own material copy, so the shared asset stays untouched.
                if (ignoreTag == null || obj.tag != ignoreTag)
                {
                    obj.renderer.material.SetColor("_Color", color);
                }
            }

            foreach (Transform trans in obj.transform)
                setColor(trans.gameObject, color, ignoreTag);
        }

        /// <summary>
        /// Sets teh color for on object, except for certain tags and names
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="color"></param>
        /// <param name="ignoreTag"></param>
        /// <param name="ignore"></param>
        public static void setColor(GameObject obj, Color color, string ignoreTag, List<string> ignoreNames)
        {
            if (obj == null)
                return;

            if (obj.renderer)
            {
                if (ignoreTag == null || obj.tag != ignoreTag)
                {
                    // ignoreNames must not be null; a name match skips only that object, not its
                    // children.
                    if (!ignoreNames.Contains(obj.name))
                        obj.renderer.material.SetColor("_Color", color);
                }
            }

            foreach (Transform trans in obj.transform)
                setColor(trans.gameObject, color, ignoreTag, ignoreNames);
        }

        /// <summary>
        /// Set the glowing color of an object with the word glow in it's name
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="color"></param>
        public static void setGlowColor(GameObject obj, Color color)
        {
            if (obj.renderer && obj.name.IndexOf("Glow") >= 0)
                obj.renderer.material.SetColor("_Color", color);

            foreach (Transform trans in obj.transform)
                setGlowColor(trans.gameObject, color);
        }

        /// <summary>
        /// Hides all objects (including children) that use the specified shader name.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="color"></param>
        public static void HideObjectsWithShader(GameObject obj, string shaderName)
        {
            if (obj.renderer && obj.renderer.material.shader.name.Contains(shaderName))
                obj.renderer.enabled = false;

            foreach (Transform trans in obj.transform)
                HideObjectsWithShader(trans.gameObject, shaderName);
        }

        /// <summary>
        /// Get an objects first material, except those using the given tag
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="ignoreTag"></param>
        /// <returns></returns>
        public static Material getFirstMaterial(this GameObject obj, params string[] ignoreTag)
        {
            if (obj.renderer != null)
            {
                int index = -1;
                // A null list makes every renderer eligible; an ignored object's children are
                // still searched.
                if (ignoreTag != null)
                    index = Array.IndexOf(ignoreTag, obj.tag);

                if (index == -1)
                    return obj.renderer.material;
                else
                    Console.WriteLine(obj.tag);
            }

            foreach (Transform trans in obj.transform)
            {
                Material mtl = getFirstMaterial(trans.gameObject, ignoreTag);
                if (mtl != null)
                    return mtl;
            }

            return null;
        }

        /// <summary>
        /// Changes the material on an object and its children, leaving out certain tags
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="mtl"></param>
        public static void setMaterial(this GameObject obj, Material material, params string[] ignoreTags)
        {
            if (obj.renderer != null)
            {
                int index = -1;

                if (ignoreTags != null && ignoreTags.Length > 0)
                    index = Array.IndexOf(ignoreTags, obj.tag);

                // Skips the assignment when the renderer already holds this material.
                if(index == -1 && obj.renderer.material != material)
                    obj.renderer.material = material;
            }

            foreach (Transform trans in obj.transform)
                setMaterial(trans.gameObject, material, ignoreTags);
        }

        public static void getRenderers(GameObject obj, ref List<Renderer> rendererList, List<string> nameFilter, params string[] ignoreTags)
        {
            // nameFilter must not be null; a filtered object's children are still visited.
            if (obj.renderer && !nameFilter.Contains(obj.name))
            {
                int index = -1;

                if (ignoreTags != null && ignoreTags.Length > 0)
                    index = Array.IndexOf(ignoreTags, obj.tag);

                if (index == -1)
                    rendererList.Add(obj.renderer);
            }

            foreach (Transform trans in obj.transform)
                getRenderers(trans.gameObject, ref rendererList, nameFilter, ignoreTags);
        }

        /// <summary>
        /// Attempts to clean up materials by destroying them recursively
        /// </summary>
        /// <remarks>
        /// Exception is made for materials with a certain tag (which may have been cached by ID)
        /// </remarks>
        /// <param name="obj"></param>
        /// <param name="ignoreTag"></param>
        public static void destroyMaterial(GameObject obj, string ignoreTag)
        {
            // Destroy is deferred to the end of the frame. A null ignoreTag matches no tag, so
            // every renderer's material is destroyed.
            if (obj.renderer && obj.tag != ignoreTag)
                GameObject.Destroy(obj.renderer.material);

            foreach (Transform trans in obj.transform)
                destroyMaterial(trans.gameObject, ignoreTag);
        }

        /// <summary>
        /// Attempts to clean up materials and meshes by destroying them recursively
        /// </summary>
        /// <param name="obj"></param>
        public static void destroyEverything(GameObject obj)
        {
            if (obj.renderer)
            {
                GameObject.DestroyImmediate(obj.renderer.material);
                obj.renderer.material = null;
            }

            // Destroy any mesh assets
            MeshFilter meshFilter = obj.GetComponent<MeshFilter>();
            if(meshFilter)
            {
                GameObject.Destroy(meshFilter.mesh);
                meshFilter.mesh = null;
            }

            foreach (Transform trans in obj.transform)
                destroyEverything(trans.gameObject);
        }

        /// <summary>
        /// Set a material vector value recursively for an object
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="vectorName"></param>
        /// <param name="vectorValue"></param>
        public static void setMaterialVectorValue(this GameObject obj, string vectorName, Vector4 vectorValue)
        {
            if (obj.renderer != null)
                obj.renderer.material.SetVector(vectorName, vectorValue);

            foreach (Transform trans in obj.transform)
                setMaterialVectorValue(trans.gameObject, vectorName, vectorValue);
        }

        /// <summary>
        /// Set a material float value recursively for an object
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="floatName"></param>
        /// <param name="floatValue"></param>
        public static void setMaterialFloatValue(GameObject obj, string floatName, float floatValue)
        {
            if (obj.renderer != null)
                obj.renderer.material.SetFloat(floatName, floatValue);

            foreach (Transform trans in obj.transform)
                setMaterialFloatValue(trans.gameObject, floatName, floatValue);
        }

        /// <summary>
        /// Set a material float value recursively for an object
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="floatName"></param>
        /// <param name="floatValue"></param>
        public static void setMaterialFloatValue(GameObject obj, string floatName, float floatValue, params string[] ignoreTags)
        {
            int index = -1;

            // Unlike setTexture, an ignored object's children are still visited.
            if (ignoreTags != null && ignoreTags.Length > 0)
                index = Array.IndexOf(ignoreTags, obj.tag);

            if (obj.renderer != null && index == -1)
                obj.renderer.material.SetFloat(floatName, floatValue);

            foreach (Transform trans in obj.transform)
                setMaterialFloatValue(trans.gameObject, floatName, floatValue, ignoreTags);
        }

        /// <summary>
        /// Set a material float value recursively for an object
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="floatName"></param>
        /// <param name="floatValue"></param>
        public static void setMaterialTextureValue(GameObject obj, string floatName, Texture textureValue, params string[] ignoreTags)
        {
            int index = -1;

            if (ignoreTags != null && ignoreTags.Length > 0)
                index = Array.IndexOf(ignoreTags, obj.tag);

            if (obj.renderer != null && index == -1)
                obj.renderer.material.SetTexture(floatName, textureValue);

            foreach (Transform trans in obj.transform)
                setMaterialTextureValue(trans.gameObject, floatName, textureValue, ignoreTags);
        }

        /// <summary>
        /// Set a material color recursively for an object
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="floatName"></param>
        /// <param name="floatValue"></param>
        public static void setMaterialColorValue(GameObject obj, string floatName, Color color, params string[] ignoreTags)
        {
            int index = -1;

            if (ignoreTags != null && ignoreTags.Length > 0)
                index = Array.IndexOf(ignoreTags, obj.tag);

            if (obj.renderer != null && index == -1)
                obj.renderer.material.SetColor(floatName, color);

            foreach (Transform trans in obj.transform)
                setMaterialColorValue(trans.gameObject, floatName, color, ignoreTags);
        }

        /// <summary>
        /// Changes the texture on an object and its children, leaving out certain tags
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="texture"></param>
        public static void setTexture(GameObject obj, Texture texture, params string[] ignoreTags)
        {
            int index = -1;
            if (ignoreTags != null && ignoreTags.Length > 0)
                index = Array.IndexOf(ignoreTags, obj.tag);

            // A matching tag skips the whole subtree. Children are handled by the two-argument
            // overload, so below the first level only fx and lut are excluded, whatever tags the
            // caller passed.
            if (index == -1)
            {
                if (obj.renderer != null)
                {
                    obj.renderer.material.mainTexture = texture;
                }

                foreach (Transform trans in obj.transform)
                    setTexture(trans.gameObject, texture);
            }
        }

        public static void setTexture(GameObject obj, Texture texture)
        {
            // Don't change FX textures EVER, since sometimes they have custom lighting properties
            setTexture(obj, texture, new string[] { "fx", "lut" });
        }

        public static void setSkinTexture(this GameObject obj, string name, Texture texture)
        {
            // An fx or lut object stops the whole subtree, children included.
            if (obj.tag == "fx" || obj.tag == "lut")
                return;

            if (obj.renderer != null)
                obj.renderer.material.SetTexture(name, texture);

            foreach (Transform trans in obj.transform)
                setSkinTexture(trans.gameObject, name, texture);
        }

        /// <summary>
        /// Sets the color of a material, leaving out objects with certain tags
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="propertyName"></param>
        /// <param name="color"></param>
        public static void SetMaterialColor(this GameObject obj, string propertyName, Color color)
        {
            // Leave out VFX
            if (obj.tag == "fx" || obj.tag == "lut")
                return;

            if (obj.renderer != null)
            {
                // We cannot set a color on thw word SHARED material. That causes all materials to change like crazy
                obj.renderer.material.SetColor(propertyName, color);
            }

            foreach (Transform trans in obj.transform)
                SetMaterialColor(trans.gameObject, propertyName, color);
        }

        /// <summary>
        /// Copy an object (from same parent)
        /// </summary>
        /// <param name="template"></param>
        /// <param name="amount"></param>
        /// <returns></returns>
        public static GameObject copy(this GameObject template)
        {
            return copy(template, template);
        }

        /// <summary>
        /// Copy an object (from parent's parent)
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="template"></param>
        /// <returns></returns>
        public static GameObject copy(GameObject parent, GameObject template)
        {
            GameObject obj = (GameObject)GameObject.Instantiate(template);
            // The copy becomes a sibling of parent; copy(template) therefore places it beside the
            // template.
            obj.transform.parent = parent.transform.parent;
            obj.transform.position = Vector3.zero;
            obj.transform.localPosition = Vector3.zero;
            obj.transform.localRotation = Quaternion.identity;
            obj.transform.localScale = Vector3.one;
            return obj;
        }

        /// <summary>
        /// Creates an instance of an object for displaying only
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="template"></param>
        /// <param name="scale"> </param>
        /// <returns></returns>
        public static GameObject createDisplayObject(this Transform parent, string template, float scale)
        {
            UnityEngine.Object t = TemplateCache.getTemplate(template);
            if (t == null)
                Logger.Crash("template is null: " + template);

            GameObject obj = (GameObject)GameObject.Instantiate(t);
            obj.transform.parent = parent;
            obj.transform.localScale = Vector3.one * scale;
            // Fixed display angle: tilted 30 degrees and turned to face back along the parent's
            // forward axis.
            obj.transform.localRotation = Quaternion.Euler(30.0f, 180.0f, 0.0f);
            obj.transform.position = Vector3.zero;

            if (obj.collider != null)
                obj.collider.enabled = false;

            if (obj.rigidbody != null)
            {
                obj.rigidbody.useGravity = false;
                obj.rigidbody.Sleep();
            }

            // Turn off the GPU skin if this thing has one
            GPUSkin gpuSkin = obj.GetComponentInChildren<GPUSkin>();
            if (gpuSkin != null)
                gpuSkin.Active = false;

            // Look up the unit AI and turn it off 
            UnitAI unitAI = obj.GetComponent<UnitAI>();
            if (unitAI != null)
                unitAI.disable();

            // Turn off the trail renderers
            TrailRenderer[] renderers = obj.GetComponentsInChildren<TrailRenderer>();
            foreach (TrailRenderer trailRenderer in renderers)
                trailRenderer.enabled = false;

            // Turn off decal templates - the decal system doesn't dirty correctly for instances
            DecalTemplate[] decalTemplates = obj.GetComponentsInChildren<DecalTemplate>();
            foreach (DecalTemplate decalTemplate in decalTemplates)
                decalTemplate.enabled = false;

            // Turn off particles by tag
            ToggleParticles(obj, false);

            return obj;
        }

        public static void ToggleParticles(GameObject gameObject, bool enabled)
        {
            // Substring match, so any tag containing "particle" is toggled, and such objects are
            // deactivated along with their children.
            if (gameObject.tag.Contains("particle"))
                gameObject.SetActive(enabled);

            foreach (Transform trans in gameObject.transform)
                ToggleParticles(trans.gameObject, enabled);
        }

        /// <summary>
        /// Clear out an array of objects
        /// </summary>
        /// <param name="list"></param>
        public static void clearObjects(List<GameObject> list)
        {
            foreach (GameObject obj in list)
            {
                if (obj != null)
                {
                    // Destroy is deferred to the end of the frame; detaching first removes the
                    // object from its parent's children at once.
                    obj.transform.parent = null;
                    GameObject.Destroy(obj);
                }
            }

            list.Clear();
        }

        /// <summary>
        /// Disables collisions on an object and it's children
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static void disableCollisions(GameObject obj)
        {
            if (obj.collider != null)
            {
                obj.collider.enabled = false;
            }

            foreach (Transform trans in obj.transform)
                disableCollisions(trans.gameObject);
        }

        /// <summary>
        /// Pauses rendering on the scene (freeze frame mode)
        /// </summary>
        /// <param name="pause"></param>
        public static void pauseRendering(bool pause)
        {
            // Does nothing between SceneDispose and the next SceneInit.
            if(m_state != null)
                m_state.pauseRendering(pause);
        }

        /// <summary>
        /// Set the current animation frame on an object to a random position in that animation's length.
        /// </summary>
        public static void setRandomAnimationFrame(GameObject obj, string animName)
        {
            Animation anim = obj.GetComponent<Animation>();
            if (anim == null)
            {
                anim = obj.GetComponentInChildren<Animation>();
                if (anim == null)
                    return;
            }

            if (anim[animName])
            {
                float maxLength = anim[animName].length;

                float randomFactor = (float)m_random.NextDouble();
                
                // The start time stays at least one second short of the clip's end: a 3 second
                // clip starts somewhere in 0 to 2 seconds.
                anim[animName].time = ((randomFactor) * (maxLength - 1.0f));
            }
        }

        /// <summary>
        /// Play an animation on an object and it's children
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="anim"></param>
        /// <returns></returns>
        public static bool playAnimation(this GameObject obj, string anim, bool overrideAutoPlay = false)
        {
            return playAnimation(obj, anim, 1.0f, true, overrideAutoPlay);
        }

        /// <summary>
        /// Play an animation on an object and it's children
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="anim"></param>
        /// <returns></returns>
        public static void playAnimation(GameObject obj, string anim, float speed)
        {
            playAnimation(obj, anim, speed, true, false);
        }

        /// <summary>
        /// Play an animation on an object and it's children
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="anim"></param>
        /// <returns></returns>
        private static bool playAnimation(GameObject obj, string anim, float speed, bool topLevel, bool overrideAutoPlay)
        {
            // Check to see if this persistant state module isn't controlling it
            if (topLevel)
            {
                world.AnimationStateModule stateMachine = obj.GetComponent<world.AnimationStateModule>();
                if (stateMachine != null && stateMachine.isPlaying(anim))
                {
                    stateMachine.remove(anim);
                    return true;
                }
            }

            // Found on the first object in depth-first order that has the clip; returns true even
            // when the clip is already playing, without restarting it.
            if (obj.animation != null && obj.animation[anim])
            {
                bool isPlaying = obj.animation.IsPlaying(anim);

                if (!isPlaying)
                {
                    // for now, let's turn the overall animation control back on for this object.
                    if (!obj.animation.enabled)
                        obj.animation.enabled = true;

                    // if we want to use our own control, we need to override the default persistent play.
                    if(overrideAutoPlay)
                        obj.animation.playAutomatically = false;

                    // play our animation
                    obj.animation[anim].speed = speed;
                    // A negative speed starts from the end so the clip plays in reverse.
                    obj.animation[anim].time = (speed < 0.0f) ? obj.animation[anim].length : 0.0f;
                    obj.animation.Play(anim);
                }

                return true;
            }

            foreach (Transform trans in obj.transform)
                if (playAnimation(trans.gameObject, anim, speed, false, overrideAutoPlay))
                    return true;

            return false;
        }

        /// <summary>
        /// Play an animation on an object and it's children
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="anim"></param>
        /// <returns></returns>
        public static bool playAnimation(GameObject obj, string anim, string nextAnim, float speed)
        {
            if (obj.animation != null && obj.animation[anim])
            {
                // Make sure animation is enabled
                if (!obj.animation.enabled)
                    obj.animation.enabled = true;

                bool isPlaying = obj.animation.IsPlaying(anim);
                
                if (!isPlaying)
                {
                    // CrossFade with no fade length uses Unity's default fade; nextAnim is queued
                    // to play after it.
                    obj.animation[anim].speed = speed;
                    obj.animation.CrossFade(anim);
                    if (nextAnim != null)
                        obj.animation.PlayQueued(nextAnim);
                }

                return true;
            }

            foreach (Transform trans in obj.transform)
                if (playAnimation(trans.gameObject, anim, nextAnim, speed))
                    return true;

            return false;
        }

        /// <summary>
        /// Get all the animations currently playing on an animatable gameObject.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="anim"></param>
        /// <returns></returns>
        public static List<string> getCurrentPlayingAnimations(GameObject gameObject)
        {
            // If the object is null or if the object has no animations, return a null value
            if(gameObject == null || gameObject.animation == null)
                return null;

            // Seek out every animation being played in this animatable gameObject
            List<string> currentlyPlayingAnimations = new List<string>();
            foreach(AnimationState anim in gameObject.animation)
            {
                if(gameObject.animation.IsPlaying(anim.name))
                    currentlyPlayingAnimations.Add(anim.name);
            }

            // return  the results
            return currentlyPlayingAnimations;
        }

        /// <summary>
        /// What is the current playing time of an animation
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="anim"></param>
        /// <returns></returns>
        public static float getAnimTime(GameObject obj, string anim)
        {
            if (obj.animation != null && obj.animation[anim])
            {
                float time = obj.animation[anim].time;
                // Wraps looping time into one clip length: 5.5 seconds on a 2 second clip gives
                // 1.5.
                time = time % obj.animation[anim].length;
                return time;
            }

            foreach (Transform trans in obj.transform)
            {
                float time = getAnimTime(trans.gameObject, anim);
                // A child clip whose time is exactly zero counts as not found, so the search
                // continues to later children.
                if (time != 0.0f)
                    return time;
            }

            return 0.0f;
        }

        /// <summary>
        /// Fade into an animation
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="anim"></param>
        /// <returns></returns>
        public static bool fadeAnimation(GameObject obj, string anim)
        {
            if (obj.animation != null && obj.animation[anim])
            {
                // Cross-fades over one second and, unlike playAnimation, does so even when the
                // clip is already playing.
                obj.animation.CrossFade(anim, 1.0f);
                return true;
            }

            foreach (Transform trans in obj.transform)
                if (fadeAnimation(trans.gameObject, anim))
                    return true;

            return false;
        }

        /// <summary>
        /// Abort animation on items
        /// </summary>
        /// <param name="obj"></param>
        public static void stopAnimation(GameObject obj)
        {
            if (obj.animation != null && obj.tag != "fx")
                obj.animation.Stop();

            foreach (Transform trans in obj.transform)
                stopAnimation(trans.gameObject);
        }

        /// <summary>
        /// Gets the scale of a transform by gathering all the parents values
        /// </summary>
        /// <param name="parent"></param>
        /// <returns></returns>
        public static Vector3 getInverseScaleFromHeirarchy(Transform parent, GameObject owner, float baseScale)
        {
            Vector3 value = Vector3.one;

            // Multiplies local scales from parent up to, but not including, owner; if owner is not
            // an ancestor this runs to the scene root.
            while (parent != null && parent.gameObject != owner)
            {
                value.x *= parent.localScale.x;
                value.y *= parent.localScale.y;
                value.z *= parent.localScale.z;
                parent = parent.parent;
            }

            // With parent scales 2 and 0.5 and baseScale 4 the product is 4 and the result 0.25 on
            // each axis. A zero scale anywhere gives infinity.
            value = value * baseScale;
            value.x = 1.0f / value.x;
            value.y = 1.0f / value.y;
            value.z = 1.0f / value.z;

            return value;
        }

        public static Vector3 getScaleFromHeirarchy(Transform parent, GameObject owner)
        {
            Vector3 value = Vector3.one;

            while (parent != null && parent.gameObject != owner)
            {
                value.x *= parent.localScale.x;
                value.y *= parent.localScale.y;
                value.z *= parent.localScale.z;
                parent = parent.parent;
            }

            return value;
        }

        /// <summary>
        /// Convert all strings that contain the token "ui:", using their label component
        /// </summary>
        /// <param name="output"></param>
        public static void convertStrings(GameObject parent, string tag)
        {
            // The true argument includes inactive labels. The full text, prefix included, is
            // passed to the lookup.
            UILabel[] labels = parent.GetComponentsInChildren<UILabel>(true);
            foreach (UILabel output in labels)
            {
                if (output.text.StartsWith(tag))
                    output.text = Localizer.lookup(output.text, null);
            }
        }

        public static void convertStrings(this GameObject parent)
        {
            convertStrings(parent, "ui:");
        }

        /// <summary>
        /// Set the material to be the "locked" variety
        /// </summary>
        public static void setLockedShader(this GameObject obj, bool hideGlows = true)
        {
            // Retrieve the shared material
            if (m_lockedMaterial == null)
                m_lockedMaterial = ResourceLoader.Load<Material>("UI/3D/Materials/MarketLocked");

            // Remove any glow objects
            if (hideGlows)
            {
                HideObjectsWithShader(obj, "Glow");
                HideObjectsWithShader(obj, "Additive");
            }

            // SwordFX renderers are hidden even when hideGlows is false.
            HideObjectsWithShader(obj, "SwordFX");

            // Set the material
            setMaterial(obj, m_lockedMaterial);
        }

        public static bool zeroField(object val)
        {
            // Equals also compares the boxed type, so only an int 0 or a float 0 count as empty
            // here; a double 0.0 or a long 0 does not. Color.white also counts as unset.
            if (val == null || val.Equals(0) || val.Equals(0.0f) || val.Equals(string.Empty) || val.Equals(false) || val.Equals(Color.white))
                return true;

            if (val.Equals(Vector2.zero))
                return true;

            if (val.Equals(Vector3.zero))
                return true;

            return false;
        }

        /// <summary>
        /// Copy the fields from one class to another
        /// </summary>
        /// <remarks>
        /// Only copys empty values
        /// </remarks>
        /// <param name="baseObject"></param>
        /// <param name="childObject"></param>
        public static void copyFromBase(object baseObject, object childObject)
        {
            // GetFields without flags returns public fields only. Each field comes from the
            // child's type and is read from baseObject, so baseObject must be an instance of the
            // type declaring that field or GetValue throws.
            System.Reflection.FieldInfo[] fieldInfo = childObject.GetType().GetFields();

            // Now copy all fields from the template over to us, but only values that we've left blank
            foreach (System.Reflection.FieldInfo field in fieldInfo)
            {
                if (!field.IsStatic)
                {
                    object value = field.GetValue(childObject);
                    // A child value of 0, false, empty string, white or zero vector is overwritten
                    // by the base value, even if it was set on purpose.
                    if (zeroField(value))
                        field.SetValue(childObject, field.GetValue(baseObject));
                }
            }
        }

        /// <summary>
        /// Create a UI object in the current context
        /// </summary>
        /// <param name="asset"></param>
        /// <returns></returns>
        public static GameObject createUIObject(string asset)
        {
            GameObject template = TemplateCache.getTemplate(asset);
            GameObject obj = (GameObject)GameObject.Instantiate(template);
            GameObject dynamicLayer = NGUIUtils.DynamicLayer;
            obj.layer = dynamicLayer.layer;
            obj.transform.parent = dynamicLayer.transform;
            obj.transform.localScale = Vector3.one;
            obj.transform.position = Vector3.zero;
            return obj;
        }

        /// <summary>
        /// Get resource icon
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public static string resourceIcon(int index)
        {
            // Any index not listed here returns null.
            if (index == 1)
                return "ic_Credits";

            if (index == 0)
                return "ic_Phazon";

            if (index == 2)
                return "ic_Merit";

            if (index == -1)
                return "ic_XP";

            if (index == -3)
                return "ic_PowerCell";

            return null;
        }

        public static string resourceModelURL(int[] resources)
        {
            // resources needs at least three entries. All zeros falls through to the credits
            // model.
            if (resources[1] != 0 && resources[0] != 0)
                return "Resources/Prefabs/Phazon_01_and_Credits_01";

            if (resources[0] != 0)
                return "Resources/Prefabs/Phazon_01";

            if (resources[2] != 0)
                return "Resources/Prefabs/Influence_01";

            return "Resources/Prefabs/Credits_01";
        }

        public static UnityEngine.Object resourceModel(int[] resources)
        {
            return TemplateCache.getTemplate(resourceModelURL(resources));
        }

        public static GameObject createResourceIcon(settings.ObjectTemplate template, EventDelegate.Callback func)
        {
            GameObject obj = createUIObject("UI/Game/StatePanel");
            // Overrides the unit scale that createUIObject sets.
            obj.transform.localScale = Vector3.one * 48.0f;

            UIButton button = obj.GetComponent<UIButton>();

            int index = template.getResourceIndex();

            button.normalSprite = resourceIcon(index);

            NGUIUtils.setClick(obj, func, true);

            return obj;
        }

        private static UISprite costButtonSprite(GameObject parent)
        {
            // GetComponentInChildren skips inactive objects; the name lookup also finds an
            // inactive Sprite child.
            UISprite sprite = parent.GetComponentInChildren<UISprite>();
            if (sprite == null)
            {
                Transform trans = getTransform(parent, "Sprite");
                if (trans != null)
                    sprite = trans.GetComponent<UISprite>();
            }

            return sprite;
        }

        public static void setCostButtonToPromo(GameObject parent)
        {
            setCostButtonToFree(parent, Localizer.lookup("ui", "buildMenu_promo", null));
        }

        public static void setCostButtonToFree(GameObject parent, string label)
        {
            // "1 Button", "2 Buttons" and "1 Resource" must exist or this throws.
            Transform buttonOne = getTransform(parent, "1 Button");
            Transform buttonTwo = getTransform(parent, "2 Buttons");

            // Set the buttons states
            buttonOne.gameObject.SetActive(true);
            buttonTwo.gameObject.SetActive(false);

            GameObject obj = buttonOne.gameObject;

            Transform costLabel = getTransform(parent, "Label Cost");
            Transform oneTrans = getTransform(obj, "1 Resource");

            // Put label on cost header
            if (costLabel != null)
            {
                costLabel.gameObject.SetActive(true);
                NGUIUtils.setLabel(parent, "Label Cost", label);
                NGUIUtils.setLabel(oneTrans.gameObject, "Label", string.Empty);
            }
            else
            {
                NGUIUtils.setLabel(oneTrans.gameObject, "Label", label);
            }

            // Put NO icon on free resource
            UISprite oneSprite = costButtonSprite(oneTrans.gameObject);
            oneSprite.spriteName = null;
            Set3DResourceIcon(oneSprite, null, -1);
        }

        /// <summary>
        /// Update the cost button with the cost data and number of buttons that we want to show given the cost
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="template"></param>
        /// <returns></returns>
        public static GameObject updateCostButton(GameObject parent, settings.ObjectTemplate template)
        {
            return updateCostButton(parent, template.Cost(), 0, template.ProductId);
        }

        public static GameObject updateCostButton(this GameObject parent, int[] cost, int xpCost, string productId)
        {
            // Find out whether we have 1 or 2 costs
            int numCosts = 0;

            // A store product or an XP price always shows as a single slot, and a product id wins
            // over an XP cost.
            if (productId != null || xpCost != 0)
            {
                numCosts = 1;
            }
            else
            {
                numCosts = CostUtils.numCosts(cost);
            }

            Transform buttonOne = getTransform(parent, "1 Button");
            Transform buttonTwo = getTransform(parent, "2 Buttons");
            GameObject maxCostButton = null;

            // Set the buttons states
            buttonOne.gameObject.SetActive(numCosts == 1);
            buttonTwo.gameObject.SetActive(numCosts == 2);

            // Any count other than 1 returns the two-button group, including a count of 0 where
            // both groups were just hidden.
            if (numCosts == 1)
                maxCostButton = buttonOne.gameObject;
            else
                maxCostButton = buttonTwo.gameObject;

            Transform costLabel = getTransform(parent, "Label Cost");

            // Slot names are built as "1 Resource", "2 Resource", so i is both the next slot
            // number and the count of slots filled.
            int i = 1;

            if (productId != null)
            {
                Transform oneTrans = getTransform(maxCostButton, i++.ToString() + " Resource");
                
                // Put label on cost header
                if (costLabel != null)
                {
                    costLabel.gameObject.SetActive(true);
                    NGUIUtils.setLabel(parent, "Label Cost", PurchaseManager.getLocalizedPrice(productId));
                    NGUIUtils.setLabel(oneTrans.gameObject, "Label", string.Empty);
                }
                else
                {
                    NGUIUtils.setLabel(oneTrans.gameObject, "Label", PurchaseManager.getLocalizedPrice(productId));
                }

                // Put NO icon on phazon purchases
                UISprite oneSprite = costButtonSprite(oneTrans.gameObject);
                Set3DResourceIcon(oneSprite, null, -1);
                oneSprite.enabled = false;
            }
            else
            {
                // Not a promo button: use resource headers
                if (costLabel != null)
                    costLabel.gameObject.SetActive(false);

                // Check for purchases made with XP
                if (xpCost != 0)
                {
                    world.Player p = world.Player.getPlayer(world.UserSerialization.ELocation.Home);
                    
                    Transform oneTrans = getTransform(maxCostButton, i++.ToString() + " Resource");
                    string rating = TextUtils.getResourceString((int)settings.ObjectSettings.Costs.ECost.UpgradePoints, xpCost);
                    
                    // XP check uses the player's tier points
                    TextUtils.setButtonLabel(oneTrans.gameObject, "Label", rating, p.Tier.Points >= xpCost);

                    setButtonResourceIcon(oneTrans.gameObject, XP_ICON);
                }
                else
                {
                    int index = 0;
                    // index is the position in the cost array and doubles as the resource id
                    // passed to the icon; for cost {0, 50, 0} slot 1 gets index 1.
                    foreach (int c in cost)
                    {
                        if (c != 0)
                        {
                            // Only support 1 resource cost, since we use the 'cost' header to represent everything else
                            Transform oneTrans = getTransform(maxCostButton, i.ToString() + " Resource");

                            TextUtils.setResourceLabel(oneTrans.gameObject, cost, index, "Label");
                            setButtonResourceIcon(oneTrans.gameObject, index);
                            // Stops after the second non-zero cost; any further non-zero entries
                            // are not shown.
                            if (i++ >= 2)
                                break;
                        }
                        index++;
                    }
                }
            }

            return maxCostButton;
        }

        public static void setButtonResourceIcon(this GameObject obj, int resource)
        {
            setButtonResourceIcon(obj, resource, -1);
        }

        public static void setButtonResourceIcon(GameObject obj, int resource, int layer)
        {
            UISprite sprite = costButtonSprite(obj);
            if (sprite == null)
                return;

            // Every case below swaps the 2D sprite for a 3D prefab and clears the sprite name;
            // resources not listed keep the name from resourceIcon, which may be null.
            sprite.spriteName = resourceIcon(resource);

            switch (resource)
            {
                case (int)settings.ObjectSettings.Costs.ECost.Credits:	
                    Set3DResourceIcon(sprite, "Resources/Prefabs/UICredit", layer);
                    sprite.spriteName = string.Empty;
                    break;

                case (int)settings.ObjectSettings.Costs.ECost.PurchasedPhazon:	
                    Set3DResourceIcon(sprite, "Resources/Prefabs/UIPhazon", layer);
                    sprite.spriteName = string.Empty;
                    break;

                case (int)settings.ObjectSettings.Costs.ECost.Influence:		
                    Set3DResourceIcon(sprite, "Resources/Prefabs/UIInfluence", layer);
                    sprite.spriteName = string.Empty;
                    break;

                case (int)settings.ObjectSettings.Costs.ECost.HonorRating:
                    Set3DResourceIcon(sprite, "Resources/Prefabs/UIRating", layer);
                    sprite.spriteName = string.Empty;
                    break;

                case (int)settings.ObjectSettings.Costs.ECost.PowerCell:
                    Set3DResourceIcon(sprite, "Resources/Prefabs/UIPowerCell", layer);
                    sprite.spriteName = string.Empty;
                    break;

                // XP_ICON is not one of the indices resourceIcon knows, so XP only gets an icon
                // through this case.
                case XP_ICON:
                    Set3DResourceIcon(sprite, "Resources/Prefabs/UIXP", layer);
                    sprite.spriteName = string.Empty;
                    break;
            }
        }

        public static void Set3DResourceIcon(this UIWidget sprite, string templateName, int layer)
        {
            // The previous icon is removed with DestroyImmediate so it is gone before a new child
            // with the same name is added; a null template only clears it.
            Transform oldIcon = getTransform(sprite.gameObject, "Icon3D");
            if (oldIcon != null)
                GameObject.DestroyImmediate(oldIcon.gameObject);

            if (templateName != null)
            {
                GameObject icon = TemplateCache.getTemplate(templateName);
                if (icon != null)
                {
                    GameObject instance = (GameObject)GameObject.Instantiate(icon);
                    instance.name = "Icon3D";

                    // A negative layer means the icon takes the sprite's layer.
                    SetLayer(instance, layer >= 0 ? layer : sprite.gameObject.layer);

                    instance.transform.parent = sprite.transform;
                    instance.transform.localPosition = sprite.localCenter;
                    instance.transform.localRotation = Quaternion.identity;
                    instance.transform.localScale = Vector3.one;

                    // The counter is global and never reset, so every renderer of every icon
                    // created gets its own _OffsetIndex value: 0, 1, 2 and so on.
                    foreach (Renderer renderer in instance.GetComponentsInChildren<Renderer>())
                        renderer.material.SetFloat("_OffsetIndex", (float)m_materialOffsetID++);
                }
            }
        }

        public static bool addPowerCellIcon(Transform parent, string sprite)
        {
            Transform spriteTransform = getTransform(parent.gameObject, sprite);
            // An existing Icon3D means the icon was already added, so repeated calls do nothing
            // and report success.
            if (getTransform(spriteTransform.gameObject, "Icon3D") != null)
                return true;

            setButtonResourceIcon(spriteTransform.gameObject, (int)settings.ObjectSettings.Costs.ECost.PowerCell);
            spriteTransform = getTransform(spriteTransform.gameObject, "Icon3D");
            // Returns false when the power cell prefab could not be loaded and no icon was made.
            if (spriteTransform == null)
                return false;

            doHardCodedBSToPowerCellIcon(spriteTransform);
            return true;
        }

        public static void activatePowerCell(Transform activeCell)
        {
            UnityEngine.Object template = TemplateCache.getTemplate("Resources/Prefabs/UIPowerCell_Activate");
            GameObject copy = (GameObject)GameObject.Instantiate(template);
            SetLayer(copy, activeCell.gameObject.layer);

            copy.transform.parent = activeCell.parent;
            copy.transform.localPosition = Vector3.zero;
            copy.transform.localScale = activeCell.localScale;
            // The original is shrunk to a thousandth of its size instead of being deactivated, and
            // the copy takes over its scale.
            activeCell.localScale = Vector3.one * 0.001f;
        }

        public static void doHardCodedBSToPowerCellIcon(Transform trans)
        {
            trans.localScale = Vector3.one * 40.0f;
            Transform fx = getTransform(trans.gameObject, "UIPowerCellFX");
            if (fx != null)
            {
                fx.renderer.material.SetFloat("_TemporalOffset", m_temporalOffset);
                // Each call offsets the next FX in time: the first icon gets 0, the second
                // 0.27156, the third 0.54312. The value grows without wrapping.
                m_temporalOffset += 0.27156f;
            }
        }

        public static Vector3 SnapTo(Vector3 value, float snap)
        {
            // A zero or negative snap leaves the vector unchanged.
            if (snap != 0.0f && snap > 0.0f)
            {
                value.x = SnapTo(value.x, snap);
                value.y = SnapTo(value.y, snap);
                value.z = SnapTo(value.z, snap);
            }

            return value;
    }

        public static float SnapTo(float value, float snap)
        {
            if (snap != 0.0f)
            {
                // Mathf.Round rounds halves to the even number: 7.3 with snap 2 gives 8, while 5
                // with snap 2 rounds 2.5 down to 2 and gives 4.
                return Mathf.Round(value / snap) * snap;
            }
                return value;
        }

        public static void GameLightsEnabled(bool enabled)
        {
            // Find the game lights
            GameObject lights = GameObject.Find("GameLights");
            if (lights != null)
            {
                foreach (Transform lightHolder in lights.transform)
                    lightHolder.gameObject.SetActive(enabled);
            }
        }

        public static void StoreLightsEnabled(bool enabled)
        {
            // Find the store lights
            GameObject lights = GameObject.Find("StoreLights");
            if (lights != null)
            {
                foreach (Transform lightHolder in lights.transform)
                    lightHolder.gameObject.SetActive(enabled);
            }
        }

        public static GameObject highlightButton(GameObject button)
        {
            GameObject highlight = createUIObject("UI/Game/TutorialHighlight");
            // Reparenting keeps the layer createUIObject gave it.
            highlight.transform.parent = button.transform;
            highlight.transform.position = Vector3.zero;
            highlight.transform.localPosition = Vector3.zero;
            highlight.transform.localScale = Vector3.one;
            return highlight;
        }

        /// <summary>
        /// Deep clones a gameobject and stores about the world position. Assumes that whatever writes newly 
        /// created transform relative to the ParentTransform.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="newParentTransformm"></param>
        /// <returns></returns>
        public static GameObject DeepClone(GameObject source, Transform parentTransform, System.Type[] componentFilters, string[] tagFilters, bool includeInactive)
        {
            // create a empty gameobject
            GameObject target = new GameObject();
            target.name = source.name;

            // match the world transforms
            target.transform.parent = parentTransform;
            // Local values are copied, so the clone only matches the source in world space when
            // parentTransform has the same world transform as the source's parent.
            target.transform.localPosition = source.transform.localPosition;
            target.transform.localRotation = source.transform.localRotation;
            target.transform.localScale = source.transform.localScale;

            // Set the layer, or the dynamic content won't bubble events correctly.
            target.layer = source.layer;
            
            // shortcut to determine if we should apply the filters to this branch of the hierarchy
            bool applyFilters = Array.IndexOf(tagFilters, source.tag) >= 0;

            // add all the valid components
            if (componentFilters != null && applyFilters)
            {
                foreach (System.Type type in componentFilters)
                {
                    // build a list of components that fit, for filtering during deep clone.
                    Component component = source.GetComponent(type);
                    if (component != null)
                    {
                        // replicate the source component without copying it
                        Type componentType = component.GetType();
                        // The component is added by the filter type, while the branches below test
                        // the source's actual type, so a filter naming a base type gets no mesh or
                        // material copied.
                        Component temp = target.AddComponent(type);
                        
                        if (componentType == typeof(MeshFilter))
                        {
                            // Only copy the mesh, not the component, since we use a custom mesh class
                            ((MeshFilter)temp).mesh = ((MeshFilter)component).mesh;
                        }
                        else if (componentType == typeof(MeshRenderer))
                        {
                            ((MeshRenderer)temp).material = ((MeshRenderer)component).material;
                        }
                    }
                }
            }

            // deep clone to add the children back recursively
            foreach (Transform child in source.transform)
            {
                // activeInHierarchy is false for every child of an inactive source, so without
                // includeInactive a whole inactive branch is skipped.
                if (child.gameObject.activeInHierarchy || includeInactive)
                    DeepClone(child.gameObject, target.transform, componentFilters, tagFilters, includeInactive);
            }

            return target;
        }

        /// <summary>
        /// Takes a copy (cloned gameobject) and sets it up to appear to be flashed in and out.
        /// </summary>
        /// <param name="copy"></param>
        public static void setupObjectToFlash(GameObject copy)
        {
            // remove the scripts and decals
            MonoBehaviour[] scripts = copy.GetComponents<MonoBehaviour>();
            // Only scripts on the root object are disabled; the null check skips entries for
            // missing scripts.
            foreach (MonoBehaviour script in scripts)
            {
                if (script != null)
                    script.enabled = false;
            }

            DecalTemplate[] templates = copy.GetComponentsInChildren<DecalTemplate>();
            foreach (DecalTemplate template in templates)
                template.enabled = false;

            // Turn off the GPU skin if this thing has one
            GPUSkin gpuSkin = copy.GetComponentInChildren<GPUSkin>();
            if (gpuSkin != null)
                gpuSkin.Active = false;

            // Only the first Animation found in the hierarchy is disabled.
            Animation anim = copy.GetComponentInChildren<Animation>();
            if (anim != null)
                anim.enabled = false;
        }

        /// <summary>
        /// Flashes an object in and out. Optionally ignores fx tagged objects. 
        /// </summary>
        /// <param name="original"></param>
        /// <param name="copy"></param>
        public static void flashObject(GameObject original, bool ignoreFX, bool doNotFilter)
        {
            // Reuses an existing SelectionRenderer if the object already has one.
            SelectionRenderer renderer = NGUITools.AddMissingComponent<SelectionRenderer>(original);
            renderer.SinglePing = true;
            renderer.DoNotFilter = doNotFilter;
            renderer.FadeIn();
        }

        public static void clickButton(this GameObject parent, string name)
        {
            Transform tutButton = utils.UnityUtils.getTransform(parent, name);
            clickButton(tutButton);
        }

        public static void clickButton(Transform button)
        {
            // Muting the sound component keeps a scripted click silent.
            UIPlaySound hover = button.GetComponent<UIPlaySound>();
            if (hover != null)
                hover.enabled = false;

            // SendMessage logs an error if nothing on the button handles OnClick.
            button.gameObject.SendMessage("OnClick");

            if (hover != null)
                hover.enabled = true;
        }

        /// <summary>
        /// Create a circle FX
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="radius"></param>
        /// <returns></returns>
        public static GameObject createCircle(Transform parent, float radius)
        {
            return createCircle(parent, radius, "UI/3D/Materials/GenericHint");
        }

        /// <summary>
        /// Create a circle FX
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="radius"></param>
        /// <returns></returns>
        public static GameObject createCircle(Transform parent, float radius, string materialName)
        {
            GameObject obj = new GameObject();
            // The fx tag keeps texture and colour helpers in this class from touching the circle.
            obj.tag = "fx";
            obj.AddComponent(typeof(MeshFilter));
            obj.AddComponent(typeof(MeshRenderer));
            Material material = MaterialCache.getMaterial(materialName);

            MeshFilter meshFilter = obj.GetComponent<MeshFilter>();
            meshFilter.mesh = MeshUtils.CreateCircle(radius, 0.5f, calculateNumSegments(radius), new Vector2(0.5234375f, 0.000000f), new Vector2(0.7265625f, 1.000000f), new Vector2(0.3125f, 0.000000f), new Vector2(0.46875f, 1.000000f));
            obj.transform.parent = parent;

            obj.transform.localPosition = new Vector3(0, 0.05f, 0);
            obj.renderer.material = material;
            return obj;
        }

        private static int calculateNumSegments(float radius)
        {
            // Radius is clamped to 1..15 and divided by 14, and Lerp clamps its factor to 0..1.
            // Radius 1 gives 16 segments, radius 7.5 gives 72, radius 15 and above gives 128.
            float value = Mathf.Clamp(radius, MIN_RANGE, MAX_RANGE) / (MAX_RANGE - MIN_RANGE);
            return (int)Mathf.Lerp(8.0f, 128.0f, value);
        }

        /// <summary>
        /// What's the max height on a mesh
        /// </summary>
        /// <param name="scale"></param>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static float renderHeight(GameObject obj)
        {
            float bounds = 0.0f;
            // fx objects and anything named Build are skipped with their whole subtree.
            if (obj.tag != "fx" && obj.name != MODE_BUILD)
            {
                if (obj.renderer != null)
                {
                    Bounds objBounds = obj.renderer.bounds;
                    Vector3 size = objBounds.size;
                    bounds = size.y;
                }

                float value;
                foreach (Transform trans in obj.transform)
                {
                    value = renderHeight(trans.gameObject);
                    // Takes the tallest single world-space bounds, not the combined extent of the
                    // hierarchy.
                    bounds = Mathf.Max(value, bounds);
                }
            }

            return bounds;
        }

        public static void setNumber(this GameObject parent, int val)
        {
            // look for level number
            Transform number = getTransform(parent, "LevelNumber");
            if (number != null)
                setMaterialFloatValue(number.gameObject, "_Number", val);
        }

        /// <summary>
        /// A recursive QueueDepth iterator. This changes the renderqueues to be incremental for all transparent objects 2500+
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="increment"></param>
        public static void SetRenderQueue(GameObject obj, int queueDepth, bool increment)
        {
            // Query for the components

            Renderer parent = obj.GetComponent<Renderer>();

            // queueDepth is passed by value, so siblings all receive the same value rather than a
            // running count. With a start of 3000 and increment on, a root renderer gets 3001 and
            // each of its renderer children 3002.
            if (parent != null)
            {
                if (increment)
                    queueDepth++;

                // Only mess with transparent objects
                if (parent.sharedMaterial.renderQueue >= 2500)
                    parent.material.renderQueue = queueDepth;
            }

            // Iterate for children
            foreach (Transform trans in obj.transform)
                SetRenderQueue(trans.gameObject, queueDepth, increment);
        }

        /// <summary>
        /// Calculate the distance between two quaternions
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <param name="radius"></param>
        /// <returns></returns>
        public static float GetQuaternionDistance(Quaternion quatA, Quaternion quatB, float radius)
        {
            // Determine the objects arc length from minAlpha to maxAlpha
            float arcLength = 2 * Mathf.PI * radius;
            // The absolute dot product in 0..1 is mapped to 0.5..1. With radius 1, a dot of 1 or
            // -1 gives 0, a dot of 0 gives pi.
            float deltaRotation = Mathf.Abs(Quaternion.Dot(quatA, quatB));
            deltaRotation = (deltaRotation * 0.5f) + 0.5f;

            return (1.0f - deltaRotation) * arcLength;
        }

        /// <summary>
        /// Returns the smallest power of two value that is not below the given value.
        /// </summary>
        /// <param name="value">The value to check.</param>
        /// <returns>The smallest power of two value not below value.</returns>
        public static int GetNextLowerPowerOfTwoValue(int value)
        {
            int ret = 1;
            // Returns the smallest power of two not below value: 5 gives 8, 8 stays 8, and any
            // value of 1 or less gives 1.
            while (ret < value)
                ret *= 2;
            return ret;
        }

        public static void startToggled(Transform trans)
        {
            // FORCE THE SETTING (not the original game object)
            TweenColor tween = trans.GetComponent<TweenColor>();
            UILabel sprite = trans.GetComponent<UILabel>();
            // Swaps the tween ends and shows the old start colour: from A and to B becomes label
            // A, from B, to A. Both TweenColor and UILabel must be present.
            sprite.color = tween.from;
            tween.from = tween.to;
            tween.to = sprite.color;
        }

        public static void setActive(Transform trans, bool active)
        {
            if(trans != null)
                if(trans.gameObject.activeSelf != active)
                    trans.gameObject.SetActive(active);
        }

        private static State m_state;
        private static UnityEngine.Material m_lockedMaterial;
        private const float MIN_RANGE = 1.0f;
        private const float MAX_RANGE = 15.0f;
        private static int                  m_materialOffsetID = 0;
        private static float                m_temporalOffset = 0.0f;

        /// <summary>
        /// We capture the state of the scene for freeze frame mode (it's used in several places)
        /// </summary>
        class State
        {
            int m_cullingMask;
            CameraClearFlags m_clearFlags;
            Color m_backgroundColor;
            int m_depth;
            
            public State()
            {
            }

            /// <summary>
            /// Nesting counter: only the first pause saves and changes the main camera, and only
            /// the matching last resume restores it, so overlapping paused screens can each call
            /// pause and resume freely.
            /// </summary>
            public void pauseRendering(bool pause)
            {
                if (pause)
                {
                    m_depth++;
                    if (m_depth == 1)
                    {
                        m_cullingMask = UnityEngine.Camera.main.cullingMask;
                        m_clearFlags = UnityEngine.Camera.main.clearFlags;
                        m_backgroundColor = UnityEngine.Camera.main.backgroundColor;
                        // Depth-only clearing with a culling mask of zero draws no scene objects,
                        // which leaves the last rendered frame on screen as the freeze frame.
                        UnityEngine.Camera.main.clearFlags = CameraClearFlags.Depth;
                        UnityEngine.Camera.main.backgroundColor = new Color(0.125f, 0.125f, 0.125f);
                        UnityEngine.Camera.main.cullingMask = 0;

                        // Turn off decal rendering
                        DecalRenderer.ENABLED = false;
                    }
                }
                else
                {
                    m_depth--;
                    if (m_depth == 0)
                    {
                        // Only the restore checks Camera.main for null; the pause path expects a
                        // main camera to exist.
                        if (UnityEngine.Camera.main != null)
                        {
                            UnityEngine.Camera.main.clearFlags = m_clearFlags;
                            UnityEngine.Camera.main.backgroundColor = m_backgroundColor;
                            UnityEngine.Camera.main.cullingMask = m_cullingMask;
                        }

                        // Turn decal rednering back on
                        DecalRenderer.ENABLED = true;
                    }
                    else if (m_depth < 0)
                    {
                        // An unmatched resume clamps the count back to zero so the next pause
                        // still saves the camera settings.
                        m_depth = 0;
                    }
                }
            }
        }
    }
}
