/*
 * Puts a world marker for a mech, built from a dictionary with short keys held in Data. Start
 * reads a dead flag and a Y rotation, gives the object its own hologram material tinted red when
 * dead and blue otherwise, and subscribes to repair starts. A click opens a stats screen over a
 * blurred background, showing health, damage, level, component names and a display mech. Its
 * replay button is enabled only when a replay key exists. Closing the screen, or a repair
 * starting, calls remove, which starts a fade timer that Update runs down before destroying the
 * object.
 */
using System;
using System.Collections.Generic;


using net;
using UI;
using utils;
using settings;
using world;
using combat.replay;

using Color = UnityEngine.Color;
using GameObject = UnityEngine.GameObject;
using Material = UnityEngine.Material;
using Object = UnityEngine.Object;
using Quaternion = UnityEngine.Quaternion;
using Time = UnityEngine.Time;
using UnityUtils = utils.UnityUtils;
using UnityEngine;

namespace units
{
	public class MechMarkerModule: MonoBehaviour
	{
		public const string CLICKED = "onMechMarkerClicked";
		public const string DATA = "d";
        private const float FADE_TIME = 0.5f;

        /// <summary>
        /// Start and the click handler cast this straight to Dictionary&lt;string, object&gt;, so a
        /// non-null value of any other type throws InvalidCastException.
        /// </summary>
        public object Data;

        private GameObject m_screen;
        private GameObject m_displayMech;
        private GameObject m_blurredBackground;

        /// <summary>
        /// Null means no replay is available. It is set from the rp key on click and cleared once a
        /// replay starts, so a second press does nothing.
        /// </summary>
        private string m_replayKey;
        /// <summary>
        /// Stays zero while the marker is live. remove sets it to FADE_TIME and Update counts it
        /// down, and onRepair reads zero as "not yet fading".
        /// </summary>
        private float m_timeout;
        /// <summary>
        /// Set to false only in Start and never cleared after the first click, so the stats screen
        /// opens at most once per marker.
        /// </summary>
        private bool m_clicked;
        private bool m_dead;

        private Material m_material;

		/// <summary>
		/// Stores Data under the key d. A null dictionary is reported through Logger.Bomb before
		/// the write is attempted.
		/// </summary>
		private void Serialize(Dictionary<string, object> data)
		{
            if (data == null)
            {
                Logger.Bomb("getting null data from MechMarkerModule");
            }
            data[DATA] = Data;
		}
		
		/// <summary>
		/// Leaves Data untouched when the d key is absent. A null value is reported but still
		/// assigned.
		/// </summary>
		protected void Deserialize(Dictionary<string, object> data)
		{
			if (data.ContainsKey(DATA))
			{
                if (data[DATA] == null)
                {
                    Logger.Bomb("passing null data to MechMarkerModule");
                }
                Data = data[DATA];
			}
		}

		private void Start()
		{
			m_replayKey = null;

            Dictionary<string, object> reader = (Dictionary<string, object>)Data;

            m_dead = settings.SettingsReader.getPossibleBool(reader, "s");

            float yRotation = settings.SettingsReader.getPossibleFloat(reader, "r");
			gameObject.transform.rotation = Quaternion.Euler (0.0f, yRotation, 0.0f);

            // Instantiating gives this marker its own copy of the cached material, so the outline
            // colour and fade set on it do not change the shared material.
            m_material = (Material)Object.Instantiate(utils.MaterialCache.getMaterial("fx:materials/MechMarkerHologram"));
            utils.UnityUtils.setMaterial(gameObject, m_material);
            m_material.SetColor("_OutlineColor", m_dead ? new Color(175 / 255.0f, 0 / 255.0f, 0 / 255.0f) : new Color(5 / 255.0f, 131 / 255.0f, 236 / 255.0f));

            WorldDispatcher.instance.OnStartRepair += onRepair;

            m_clicked = false;
		}

		private void OnDestroy()
		{
            if (world.WorldDispatcher.instance != null)
            {
                WorldDispatcher.instance.OnStartRepair -= onRepair;
			}
            m_screen = null;
            m_displayMech = null;
		}
	
		private void Update()
		{
            // Runs only after remove has set the timer. For example, with 0.2 s left, fade is 0.4
            // and _FadeAmount is -2, so the value climbs from -5 toward 0. At zero or below the
            // object is destroyed.
            if (m_timeout > 0)
            {
                m_timeout -= Time.deltaTime;
                if (m_timeout <= 0)
                {
                    Object.Destroy(gameObject);
                }
                else
                {
                    float fade = m_timeout / FADE_TIME;
                    m_material.SetFloat("_FadeAmount", fade * -5);
                }
            }
		}

        /// <summary>
        /// Reads n for the player name, l for a slot-to-component map, t for the mech template id
        /// (giving level, name and base health), d for a damage fraction, rp for the replay key and
        /// aaf for a string passed to applyLoadout.
        /// </summary>
        private void onMechMarkerClicked()
        {
            if (m_clicked)
            {
                return;
            }
            m_clicked = true;

            object obj = null;

            float health = 0;
            float damage = 0;
            var reader = (Dictionary<string, object>)Data;
            var playerName = string.Empty;
            if (reader.TryGetValue("n", out obj))
            {
                playerName = obj.ToString();
            }

            Dictionary<string, object> templates = null;
            if (reader.TryGetValue("l", out obj))
            {
                templates = (Dictionary<string, object>)obj;
            }

            string mechName = string.Empty;

            int level = 1;
            MechTemplate mechTmplt = null;
            if (reader.TryGetValue("t", out obj))
            {
                string id = obj.ToString();
                level = UpgradeMatrix.getLevel(id);
                mechTmplt = MechTemplate.Templates[id];
                mechName = mechTmplt.Name;
                health = mechTmplt.BaseHealth;
            }
            if (reader.TryGetValue("d", out obj))
            {
                // Convert.ToSingle accepts any IConvertible numeric type, so the damage value may
                // be stored as an int, a double or a float.
                damage = Convert.ToSingle(obj);
            }
            if (reader.TryGetValue("rp", out obj))
            {
                m_replayKey = obj.ToString();
            }

            var aaf = SettingsReader.getPossibleString(reader, "aaf");

            var categories = new List<string> { "Weapon", "Ability", "Frame", "Core" };
            var types = new Dictionary<string, string>();
            var skins = new List<string>();
            var hasCustomSkin = false;
            var cTmplts = new Dictionary<string, ComponentTemplate>();

            if (templates != null)
            {
                // Base health is adjusted for the installed components before they are walked.
                health = ComponentUtils.health(health, templates);

                foreach (var kvp in templates)
                {
                    var ctmplt = ComponentTemplate.getComponentTemplate(kvp.Value.ToString());

                    // The map is keyed by component type, so a later component of the same type
                    // overwrites an earlier one's name. Every component id is collected as a skin.
                    types[ctmplt.Type] = ctmplt.Name;
                    cTmplts[kvp.Key] = ctmplt;

                    skins.Add(ctmplt.Id);
                    if (ctmplt.Type == "Custom")
                    {
                        hasCustomSkin = true;
                    }
                }

                // The mech's base skin is appended only when no component has the type Custom.
                if (!hasCustomSkin)
                {
                    skins.Add(mechTmplt.BaseSkin);
                }
            }

            Engine.LayerManager.Current.removeAll();
            Engine.audio.AudioManager.Instance.queue("selectRigMarker");

            m_screen = NGUIUtils.Create("UI/Game/ReplayMechStats");
            UnityUtils.SetLayer(m_screen, NGUIUtils.LAYER_FOREGROUND);
            UnityUtils.convertStrings(m_screen, "ui");

            // set up blur
            m_blurredBackground = BlurredBackBufferDeferred.Create(null);
            var blurred = m_blurredBackground.GetComponent<BlurredBackBufferDeferred>();
            // Cameras are added only when the created object actually carries the blur component.
            if (blurred != null)
            {
                blurred.AddCamera(UnityEngine.Camera.main);
                blurred.AddCamera(NGUIUtils.UiCam);
            }

            // The value goes into the child "Label" under each label object, while the lines below
            // set the parent's own text to the title. For example, damage 0.256 rounds to 26,
            // which is passed as value to ui:genericPercent.
            setText("Label Health", Mathf.RoundToInt(health).ToString());
            setText("Label Damage", Localizer.lookup("ui:genericPercent",
                Localizer.sub("value", Mathf.RoundToInt(damage * 100.0f).ToString())));

            NGUIUtils.setLabel(m_screen, "Label Health", Localizer.lookup("ui:mechMarker_mechHealth"));
            NGUIUtils.setLabel(m_screen, "Label Damage", Localizer.lookup("ui:mechMarker_damage"));
            NGUIUtils.setLabel(m_screen, "Label Player", playerName);
            NGUIUtils.setLabel(m_screen, "Label Mech", mechName);
            NGUIUtils.setLabel(m_screen, "Label Level", Localizer.lookup("ui:mechMarker_mechLevel", Localizer.sub("value", level.ToString())));

            NGUIUtils.setClick(m_screen, "Button Close", onClose);
            string none = Localizer.lookup("components", "None");

            m_displayMech = UnitFactory.createDisplayMech(mechTmplt, m_screen, mechTmplt.DisplayScale);
            m_displayMech.transform.localPosition = new Vector3(180, -100, -60);
            MechTemplate.applyLoadout(skins.ToArray(), mechTmplt, m_displayMech, aaf);

            // A dead mech starts in the Damaged mode directly and gets no delayed animation
            // callback.
            if (m_dead)
            {
                var mechAnim = m_displayMech.GetComponent<MechAnimController>();
                mechAnim.InitialMode = MechAnimController.EMode.Damaged;
            }
            else
            {
                // play mech animation
                // delay the animation because the mech display
                // is busy instantiating
                Engine.ProcessManager.instance.addCallback(0.1f, onPlayAnim);
            }

            // The loop bound matches the four categories. Slot i uses "Label Component i+1",
            // putting the category heading on that label and the component name, or a grey None,
            // on its child Label.
            for (var i = 0; i < 4; i++)
            {
                var cat = categories[i];

                var tstr = Localizer.lookup("components", cat);
                var labelStr = "Label Component " + (i + 1);
                var labelTrans = UnityUtils.getTransform(m_screen, labelStr);
                NGUIUtils.setLabel(m_screen, labelStr, tstr + ":");

                if (types.ContainsKey(cat))
                {
                    NGUIUtils.setLabel(labelTrans.gameObject, "Label", types[cat]);
                }
                else
                {
                    NGUIUtils.setLabel(labelTrans.gameObject, "Label", none,
                        new Color(0.4f, 0.4f, 0.4f));
                }
            }

            // With no replay key the button stays visible but is disabled rather than wired to
            // onReplay.
            if (m_replayKey == null)
            {
                var button = UnityUtils.getTransform(m_screen, "Button");
                var btn = button.GetComponent<UIButton>();
                btn.isEnabled = false;
            }
            else
            {
                NGUIUtils.setClick(m_screen, "Button", onReplay);
            }
        }

        private void onPlayAnim(object data)
        {
            // The callback fires 0.1 s after the click. If onClose has already run, m_screen is
            // null and nothing plays.
            if (m_screen != null)
            {
                var id = m_displayMech.GetInstanceID();
                if (m_dead)
                {
                    // play dialog animation
                    units.states.StateDispatcher.instance.OnSetAnimation(id, units.MechAnimController.EMode.Damaged, true);
                }
                else
                {
                    // play dialog animation
                    units.states.StateDispatcher.instance.OnSetAnimation(id, units.MechAnimController.EMode.Chosen, true, true);
                    // restore to selected animation
                    units.states.StateDispatcher.instance.OnSetAnimation(id, units.MechAnimController.EMode.Selected, true);
                }
            }
		}

        private void setText(string parent, string text)
        {
            var trans = UnityUtils.getTransform(m_screen, parent);
            NGUIUtils.setLabel(trans.gameObject, "Label", text);
        }


        /// <summary>
        /// The null check turns repeat presses into no-ops. The order is: restore the starting
        /// layer, destroy the screen, dispose the blur, start the marker's fade and unregister it,
        /// then save the user data.
        /// </summary>
        private void onClose()
        {
            if (m_screen != null)
            {
                WorldDispatcher.instance.OnSetStartingLayer();
                Object.Destroy(m_screen);
                m_screen = null;
                disposeBackground();
                remove();
                UserSerialization.save();
            }
        }

        private void disposeBackground()
        {
            if (m_blurredBackground != null)
            {
                BlurredBackBufferDeferred.Dispose(m_blurredBackground);
                m_blurredBackground = null;
            }
        }

        private void onReplay()
        {
            // Clearing the key after starting the replay makes further presses do nothing.
            if (m_replayKey != null)
            {
                Replay.play(m_replayKey, CYTATEC.instance.getUserId(), "mm");
                m_replayKey = null;
            }
        }

        private void onRepair()
        {
            // Starts the fade only when none is running, so a repair during the fade neither
            // resets the timer nor unregisters the marker twice.
            if (m_timeout == 0.0f)
            {
                remove();
            }
        }

        /// <summary>
        /// Unregisters the marker from ObjectManager straight away, while the GameObject itself
        /// stays for FADE_TIME seconds as Update fades it.
        /// </summary>
        private void remove()
        {
            m_timeout = FADE_TIME;
            Engine.ObjectManager.instance.RemoveMechMarker(gameObject);
        }
	}
}
