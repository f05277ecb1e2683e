/*
 * Runs a short-lived Idle layer that removes itself once its 0.33 s timeout runs out. If a player
 * mech is selected again within that window, every player mech is added to the group selection,
 * OnAllCharacterSelected is raised if it has listeners, and the tapped mech's select sound is
 * queued.
 */
using UnityEngine;
using units;
using Engine;

namespace combat
{
    public class CharacterDoubleTap : Idle
    {
        float m_timeout = 0.33f;

        public CharacterDoubleTap()
        {
        }

        public override void update(float time)
        {
            base.update(time);
            // Counts down from 0.33; at 60 fps (about 0.0167 s a frame) this takes roughly 20
            // frames.
            m_timeout -= time;
            if (m_timeout <= 0)
            {
                CombatInstance.LayerManager.removeLayer(this);
            }
        }

        protected override bool TestSingleSelection
        {
            get
            {
                // Sets the Idle single-selection flag to false for as long as this layer is up.
                return false;
            }
        }


        protected override void onCharacterSelect(object data)
        {
            int id = (int)data;
            ObjectManager.Entry entry = ObjectManager.instance.getEntry(id);
            if (entry != null)
            {
                // Only ids whose object is in PlayerMechs trigger the select-all; other selections
                // do nothing here.
                int index = ObjectManager.instance.PlayerMechs.IndexOf(entry.obj);
                if (index >= 0)
                {
                    foreach (GameObject mech in ObjectManager.instance.PlayerMechs)
                    {
                        GroupControl.instance.addToSelected(mech.GetInstanceID());
                    }
                    if(CombatDispatcher.instance.OnAllCharacterSelected != null)
                    {
                        CombatDispatcher.instance.OnAllCharacterSelected();
                    }
                    PlayerAI ai = entry.unitAi as PlayerAI;
                    settings.MechTemplate mt = ai.Mech.Template;
                    Engine.audio.AudioManager.Instance.queue(mt.SelectSFX);
                }
            }
        }
    }
}
