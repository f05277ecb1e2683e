/*
 * A MonoBehaviour that spawns a mech model and shows its animations as immediate-mode GUI buttons.
 * Start and the template buttons call load, which destroys the previous model and instantiates the
 * Resources prefab named by the template. OnGUI lists every animation state and puts clips
 * starting with "Upper" on layer 1 so they blend over lower-body clips. With linking on, it also
 * crossfades the matching clip of the other half. Update spins the model at 45 degrees per second
 * and, with Rotate on, turns the turret at twice that angle.
 */
using System;
using System.Collections.Generic;
using combat;
using settings;
using UnityEngine;
using utils;
using Object = UnityEngine.Object;

namespace debug
{
  public class AnimTestInstance : MonoBehaviour
  {
    private GameObject m_target;
    private Weapon m_weapon;
    private float m_turretDisplacement;
    private bool m_rotate;
    private float m_angle = 180f;
    private bool m_link = true;

    private void Start()
    {
      MechTemplate template = MechTemplate.Templates["mech03_03"];
      load("mech02_01", template);
    }

    private void OnGUI()
    {
      if (GUI.Button(new Rect((float) Screen.width*0.5f - 50f, 0f, 100f, 50f), !m_link ? "Link" : "Unlink"))
        m_link = !m_link;
      if (GUI.Button(new Rect((float) Screen.width*0.5f + 51f, 0f, 100f, 50f), !m_rotate ? "Rotate" : "Stop"))
        m_rotate = !m_rotate;
      // Screens 768 pixels tall or less get shorter template buttons.
      int height = Screen.height <= 768 ? 10 : 30;
      Rect position = new Rect((float) (Screen.width - 100), 10f, 100f, (float) height);
      using (Dictionary<string, MechTemplate>.Enumerator enumerator = MechTemplate.Templates.GetEnumerator())
      {
        while (enumerator.MoveNext())
        {
          KeyValuePair<string, MechTemplate> current = enumerator.Current;
          if (GUI.Button(position, current.Key))
            load(current.Key, current.Value);
          // Buttons stack downward in a column with a one-pixel gap.
          position.y += (float) (height + 1);
        }
      }
      height = Screen.height <= 768 ? 20 : 40;
      position.height = (float) height;
      position.width = 200f;
      if (m_target != null)
      {
        Color color = GUI.color;
        position.x = 0f;
        position.y = 10f;
        Animation targetAnimation = (Animation) m_target.GetComponentInChildren(typeof (Animation));
        foreach (AnimationState state in targetAnimation)
        {
          string name = state.clip.name;
          // Layers are reassigned every GUI pass, and clips starting with "Upper" sit above the
          // rest.
          if (name.StartsWith("Upper"))
            targetAnimation[name].layer = 1;
          else
            targetAnimation[name].layer = 0;
          bool playing = targetAnimation.IsPlaying(name);
          // Clips that are playing are drawn in green.
          GUI.color = !playing ? color : Color.green;
          if (GUI.Button(position, name))
          {
            if (!playing)
            {
              targetAnimation.CrossFade(name, 0.25f);
              if (m_link)
              {
                // A click on "Lower_Walk" also crossfades "Upper_Walk", and a click on
                // "Upper_Fire" also crossfades "Lower_Fire".
                playLink(targetAnimation, name, "Lower_", "Upper");
                playLink(targetAnimation, name, "Upper_", "Lower");
              }
            }
            else
              targetAnimation.Stop(name);
          }
          position.y += (float) (height + 1);
        }
        GUI.color = color;
      }
    }

    private void playLink(Animation anim, string name, string match, string link)
    {
      if (!name.StartsWith(match))
        return;
      // Five characters is the length of "Upper" or "Lower". The underscore stays, so "Lower_Walk"
      // becomes "_Walk" before the new prefix is added.
      name = name.Remove(0, 5);
      name = link + name;
      anim.CrossFade(name, 0.25f);
    }

    private void Update()
    {
      // With no model loaded, nothing is moved.
      if (!(m_target != null))
        return;
      m_angle += Time.deltaTime*45f;
      m_target.transform.rotation = Quaternion.Euler(0.0f, m_angle, 0.0f);
      Transform transform1 = UnityUtils.getTransform(m_target, "Hips");
      Transform transform2 = UnityUtils.getTransform(m_target, "TURRET");
      // Models without a "Hips" bone fall back to "Waist" as the turret anchor.
      if (transform1 == null)
        transform1 = UnityUtils.getTransform(m_target, "Waist");
      // A non-zero displacement places the turret that far along the anchor bone's up axis.
      if (m_turretDisplacement != 0.0)
        transform2.position = transform1.position + transform1.up*m_turretDisplacement;
      if (!m_rotate)
        return;
      // The local rotation is relative to the body. With the body at 90 degrees, the turret gets a
      // local 180 and faces 270 in the world.
      transform2.localRotation = Quaternion.Euler(0.0f, m_angle*2f, 0.0f);
    }

    private void load(string templateName, MechTemplate template)
    {
      if (m_target != null)
      {
        DestroyObject(m_target);
        m_target = null;
      }
      if (m_weapon != null)
      {
        m_weapon.dispose();
        m_weapon = null;
      }
      Object original = Resources.Load(template.Template);
      // The new model spawns at the origin facing the current m_angle, so switching models keeps
      // the heading.
      m_target = (GameObject) Instantiate(original, Vector3.zero, Quaternion.Euler(0.0f, m_angle, 0.0f));
      m_turretDisplacement = 0.0f;
    }
  }
}
