
/*
 * Upper-body AI whose state machine loops between finding a player target and a locking attack on
 * it. createStates registers both states and returns the starting state's name, findTarget. The
 * attack state is given findTarget twice as its follow-up state names, plus the parent AI.
 */
using utils;
using UnityEngine;

using Transform = UnityEngine.Transform;
using Material = UnityEngine.Material;
using GameObject = UnityEngine.GameObject;
using Light = UnityEngine.Light;
using Vector3 = UnityEngine.Vector3;
using Quaternion = UnityEngine.Quaternion;

namespace units
{
    public class LockingUpperBodyAI : UpperBodyAI
    {
        public LockingUpperBodyAI(GameObject owner, UnitAI parent) : base(owner, parent) { }

        public const string LOCK = "lock";
        public const string UNLOCK = "unlock";
        
        protected override string createStates(Engine.Statemachine statemachine, UnitAI parent)
        {
            statemachine.addState("findTarget", new states.FindPlayerTargetState("attackTarget"));
            statemachine.addState("attackTarget", new states.LockingAttackTargetState("findTarget", "findTarget", parent));
            return "findTarget";
        }
    }
}
