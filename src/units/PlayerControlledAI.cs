/*
 * Adds EMP handling, material swapping and line-of-sight target checks to UnitAI for
 * player-controlled units. EMP starts a 0.25 s timeout that updatePosition counts down. setEMP
 * only records a pending disabled state, which the next updatePosition applies by switching the
 * renderers between their original materials and one disabled material. While the timeout is above
 * zero, canAcceptOrders is false, and only the attacker that started the EMP counts as a valid
 * disabler.
 */
using System.Collections.Generic;
using UnityEngine;
using utils;
using Engine;
using MaterialCache=utils.MaterialCache;
using PathManager=pathing.PathManager;
using StateDispatcher=units.states.StateDispatcher;
using Player=world.Player;
using StoreEnum=Engine.ObjectManager.Store;
using ValidateResult=combat.CombatUtils.ValidateResult;
using ValidateType=combat.CombatUtils.ValidateType;

namespace units
{
   public class PlayerControlledAI : UnitAI
   {
      /// <summary>
      /// Parallel lists: entry i of m_originalMaterials is the material that m_rendererList[i] had
      /// at Start, and it is restored after the EMP.
      /// </summary>
      private List<Renderer> m_rendererList;
      private List<Material> m_originalMaterials;
      private Material m_disabledMaterial;
      /// <summary>
      /// Seconds of EMP left, where 0 means the unit is not disabled; setting 0 through EMPTimeout
      /// also forgets the source.
      /// </summary>
      private float m_empTimeout;
      private int m_empSource;
      private bool m_disabledState;
      /// <summary>
      /// Requested disabled state, applied to the renderers on the next updatePosition when it
      /// differs from m_disabledState.
      /// </summary>
      private bool m_pendingDisabledState;
      public float EMPTimeout
      {
         get
         {
            return m_empTimeout;
         }
         set
         {
            m_empTimeout = value;
            if (m_empTimeout == 0)
            {
               m_empSource = 0;
            }
         }
      }
      
      protected override void Start()
      {
         base.Start();
         m_disabledState = false;
         m_pendingDisabledState = false;
         m_rendererList = new List<Renderer>();
         m_originalMaterials = new List<Material>();
         Renderer[] allRenderers = GetComponentsInChildren<Renderer>();
         foreach (Renderer r in allRenderers)
         {
            // Renderers tagged "fx" or "lut" keep their materials during an EMP.
            if (r.gameObject.tag != "fx" && r.gameObject.tag != "lut")
            {
               m_rendererList.Add(r);
               m_originalMaterials.Add(r.material);
            }
         }
         m_disabledMaterial = utils.MaterialCache.getMaterial("fx:materials/DisabledMaterial");
      }
      
      protected override void OnDestroy()
      {
         if (m_rendererList != null)
         {
            m_rendererList.Clear();
            m_rendererList = null;
         }
         if (m_originalMaterials != null)
         {
            m_originalMaterials.Clear();
            m_originalMaterials = null;
         }
         m_disabledMaterial = null;
         base.OnDestroy();
      }
      
      public override void Killed()
      {
         removeEMP();
         base.Killed();
      }
      
      #region EMP
      public override void EMP(int attackerId)
      {
         base.EMP(attackerId);
         // A repeat hit only refreshes the timeout to 0.25 s; the source and the disabled look
         // come from the first hit.
         bool wasDisabled = m_empTimeout > 0;
         m_empTimeout = 0.25f;
         if (!wasDisabled)
         {
            m_empSource = attackerId;
            setEMP(true);
         }
      }
      protected override void updatePosition(float time)
      {
         base.updatePosition(time);
         // With 0.1 s steps, 0.25 drops to 0.15, then 0.05, then below zero, so the unit
         // re-enables on the third update.
         if (m_empTimeout > 0)
         {
            m_empTimeout -= time;
            if (m_empTimeout <= 0)
            {
               m_empTimeout = 0;
               setEMP(false);
            }
         }
         if (m_pendingDisabledState != m_disabledState)
         {
            m_disabledState = m_pendingDisabledState;
            if (m_disabledState)
            {
               foreach (Renderer r in m_rendererList)
               {
                  r.material = m_disabledMaterial;
               }
            }
            else
            {
               int index = 0;
               foreach (Renderer r in m_rendererList)
               {
                  r.material = m_originalMaterials[index++];
               }
            }
         }
      }
      protected virtual void setEMP(bool disabled)
      {
         m_pendingDisabledState = disabled;
      }
      /// <summary>
      /// Ends an active EMP at once: a 0.01 s remainder with a 0.1 s step expires the countdown, so
      /// setEMP(false) and the material restore happen in this call.
      /// </summary>
      protected void removeEMP()
      {
         if (m_empTimeout > 0)
         {
            m_empTimeout = 0.01f;
            updatePosition(0.1f);
         }
      }
      /// <summary>
      /// Units not under EMP can be disabled by anyone; while one is disabled, only its original
      /// source qualifies.
      /// </summary>
      public override bool ValidTargetForDisable(int attackerId)
      {
         if (m_empTimeout == 0)
         {
            return true;
         }
         return m_empSource == attackerId;
      }
      #endregion
      
      public override bool attacker()
      {
         return true;
      }
      /// <summary>
      /// Line of sight is tested on the x/z plane from p0 to the target's stored position; when it
      /// is blocked, getBlockedLOSResult decides the result.
      /// </summary>
      public override ValidateResult validateTarget(Vector3 p0, int targetId, ObjectManager.Store ownerStore, ObjectManager.Store targetStore, ValidateType validateType)
      {
         Vector3 p1 = targetStore.position;
         Vector2 from = new Vector2(p0.x, p0.z);
         Vector2 to = new Vector2(p1.x, p1.z);
         if (PathManager.Instance.LOS(from, to, 0, targetId, false, false, false))
         {
            return ValidateResult.Success;
         }
         return getBlockedLOSResult(from, to, targetStore, validateType);
      }
      public bool Disabled
      {
         get
         {
            return !canAcceptOrders();
         }
      }
      public virtual UpperBodyAI UpperBody
      {
         get{return null;}
      }
      protected virtual Engine.Statemachine Statemachine
      {
         get { return null; }
      }
      protected bool canAcceptOrders()
      {
         return m_empTimeout == 0;
      }
   }
}
