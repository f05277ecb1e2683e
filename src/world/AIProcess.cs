/*
 * Runs AI state machines, weapon execution, pathing and timed combat events on a worker thread
 * that callers drive through update. Callers queue state machines for adding or removal in fixed
 * 64-slot arrays. On each pass the worker first disposes and drops queued removals, then adds and
 * initializes queued additions, and runs one tick with the stored time only when update has set
 * its flag. init creates the arrays and starts the thread, so it must run before any queuing;
 * deinit stops the thread before releasing them.
 */
namespace world
{
    using combat;
    using Engine;
    using Platform;
    using System;
    using System.Collections.Generic;

    public class AIProcess
    {
        /// <summary>
        /// Slot count of the pending add and remove arrays (64).
        /// </summary>
        private const int MAX_TRANSFERS = 0x40;
        private ThreadManager.ThreadHandle m_threadHandle;
        /// <summary>
        /// Active state machines, changed only by the worker thread once init has run.
        /// </summary>
        private List<Statemachine> m_stateMachines;
        private StatemachineInit[] m_stateMachinesToAdd;
        private Statemachine[] m_stateMachinesToRemove;
        private WeaponExecuter m_weaponExecuter;
        private float m_time;        
        /// <summary>
        /// Set by update and cleared by the worker when it starts a tick. Several update calls
        /// between passes produce one tick at the latest time.
        /// </summary>
        private bool m_update;
        /// <summary>
        /// Written by update alongside m_time; static, so readable without this instance.
        /// </summary>
        public static float TimeDelta;
        public static float FixedTime = 0;

        /// <summary>
        /// Queues into the first free slot; the name is passed to the machine's init when the
        /// worker takes it. Throws when all 64 slots are waiting.
        /// </summary>
        public void addStateMachine(Statemachine stateMachine, string name)
        {
            StatemachineInit init = new StatemachineInit {
                init = name,
                statemachine = stateMachine
            };
            for (int i = 0; i < 0x40; i++)
            {
                if (this.m_stateMachinesToAdd[i] == null)
                {
                    this.m_stateMachinesToAdd[i] = init;
                    return;
                }
            }
            throw new Exception("addStateMachine no free slots");
        }

        /// <summary>
        /// Lets a removal cancel an addition the worker has not taken yet.
        /// </summary>
        private bool removeFromToAddList(Statemachine stateMachine)
        {
            for (int i = 0; i < 0x40; i++)
            {
                if ((this.m_stateMachinesToAdd[i] != null) && (this.m_stateMachinesToAdd[i].statemachine == stateMachine))
                {
                    this.m_stateMachinesToAdd[i] = null;
                    return true;
                }
            }
            return false;
        }

        public void deinit()
        {
            // The thread is stopped first so the worker no longer reads the fields cleared below.
            // A failed stop is reported through Logger.Crash and teardown continues.
            if (!this.m_threadHandle.Stop())
            {
                Logger.Crash("AIProcess stop thread failed");
            }
            this.m_threadHandle = null;
            this.m_stateMachinesToAdd = null;
            this.m_stateMachinesToRemove = null;
            this.m_weaponExecuter.dispose();
            this.m_weaponExecuter = null;
            this.m_stateMachines.Clear();
            this.m_stateMachines = null;
        }

        public void init()
        {            
            this.m_stateMachinesToAdd = new StatemachineInit[0x40];
            this.m_stateMachinesToRemove = new Statemachine[0x40];
            this.m_stateMachines = new List<Statemachine>(0x20);
            this.m_weaponExecuter = new WeaponExecuter();
            // Started last, after every array and the weapon executer exist, because processRun
            // reads them immediately.
            this.m_threadHandle = ThreadManager.StartThreadForMethod(new Action<Platform.ThreadManager.ThreadHandle>(this.processRun), null);
        }

        private void processRun(ThreadManager.ThreadHandle _handle)
        {
            while (_handle.Active)
            {
                try
                {
                    // Removals run before additions, so a machine queued for both in one pass is
                    // taken out of the add queue and never started.
                    for (int j = 0; j < 0x40; j++)
                    {
                        if (this.m_stateMachinesToRemove[j] != null)
                        {
                            this.m_stateMachinesToRemove[j].dispose();
                            // The machine is disposed before the lookup. If neither the add queue
                            // nor the active list holds it, the slot is cleared and the exception
                            // is caught below, which ends this pass early. Later removal slots are
                            // then handled on the next pass.
                            if (!(this.removeFromToAddList(this.m_stateMachinesToRemove[j]) || this.m_stateMachines.Remove(this.m_stateMachinesToRemove[j])))
                            {
                                this.m_stateMachinesToRemove[j] = null;
                                throw new Exception("can't find statemachine to remove.");
                            }
                            this.m_stateMachinesToRemove[j] = null;
                        }
                    }
                    for (int i = 0; i < 0x40; i++)
                    {
                        if (this.m_stateMachinesToAdd[i] != null)
                        {
                            StatemachineInit pending = this.m_stateMachinesToAdd[i];
                            // The slot is cleared and the machine is listed before init runs. If
                            // init throws, the machine stays active and is not queued again.
                            this.m_stateMachinesToAdd[i] = null;
                            this.m_stateMachines.Add(pending.statemachine);
                            pending.statemachine.init(pending.init);
                        }                        
                    }
                    // One tick per update call: state machines first, then weapons, pathing,
                    // ability history and timed events, all with the same time. continue skips the
                    // sleep so pending work is polled again at once.
                    if (this.m_update)
                    {
                        this.m_update = false;
                        foreach (Statemachine stateMachine in this.m_stateMachines)
                        {
                            stateMachine.update(this.m_time);
                        }
                        this.m_weaponExecuter.update(this.m_time);
                        pathing.PathManager.Instance.update();
                        CombatState.instance.AbilityHistory.update(this.m_time);
                        CombatInstance.EventQueue.updateTimedEvents(this.m_time);
                        continue;
                    }
                    _handle.Sleep(1);
                }
                catch (Exception exception)
                {
                    // The exception is logged and the loop keeps running while the handle is
                    // active.
                    Logger.Exception(exception);
                }
            }
        }

        /// <summary>
        /// Queues into the first free slot; when all 64 are taken, the request is not recorded.
        /// </summary>
        public void removeStateMachine(Statemachine stateMachine)
        {
            for (int i = 0; i < 0x40; i++)
            {
                if (this.m_stateMachinesToRemove[i] == null)
                {
                    this.m_stateMachinesToRemove[i] = stateMachine;
                    return;
                }
            }
        }

        /// <summary>
        /// Only records the tick time and Unity's fixed time and flags the worker; the tick itself
        /// runs on the worker thread.
        /// </summary>
        public void update(float time)
        {
            FixedTime = UnityEngine.Time.fixedTime;
            TimeDelta = time;
            this.m_time = time;
            this.m_update = true;
        }

        public WeaponExecuter WeaponExecuter
        {
            get
            {
                return this.m_weaponExecuter;
            }
        }

        private sealed class StatemachineInit
        {
            public string init;
            public Statemachine statemachine;
        }
    }
}
