/*
 * Holds one shared set of public delegate fields through which world, UI and gameplay code
 * announce events such as object moves, selection, repairs, resource changes and leaving the
 * world. Listeners assign or combine handlers on WorldDispatcher.instance. Senders either invoke a
 * field directly or use the static helpers, which check that the instance and the handler exist
 * before calling. Init must run before any handler is attached, and Dispose drops the instance
 * together with every attached handler, after which the helpers do nothing.
 */
using UnityEngine;

namespace world
{
    public class WorldDispatcher 
    {
        static public WorldDispatcher instance = null;
        static public void Init()
        {
            instance = new WorldDispatcher();
        }
        static public void Dispose()
        {
            // Handlers lived on the dropped instance, so after a later Init, listeners must
            // subscribe again.
            instance = null;
        }

        /// <summary>
        /// Private, so Init is the only way to create the shared instance.
        /// </summary>
        private WorldDispatcher()
        {

        }

        public delegate void onCallback();
        public delegate void onDataCallback(object data);
        /// <summary>
        /// The handler writes its answer into data by reference, letting a sender ask listeners for
        /// a value.
        /// </summary>
        public delegate void onGetDataCallback(int id, ref object data);

        public delegate void onTargetedCallback(int id);
        public delegate void onTargetedDataCallback(int id, object data);
        /// <summary>
        /// The ref bool lets a handler report a result back to the caller.
        /// </summary>
        public delegate void onTargetedReturnCallback(int id, ref bool save);

        public delegate void onMove(int id, Vector3 from, Vector3 to, bool placed);
        public delegate void onRotating(GameObject id);
        public delegate void onRotate(int id, Quaternion from, Quaternion to);

        public delegate void onResourcesUpdated(int[] deltas);

        public delegate void onOpenRearchScreen(GameObject screen, string mechId, settings.ComponentTemplate componentTemplate, settings.PowerTemplate powerTemplate);

        /// <summary>
        /// These are plain public fields, not events, so any code can invoke them or overwrite them
        /// with =, which replaces every handler already attached.
        /// </summary>
        public onMove               OnObjectMoved;
        public onMove               OnObjectPositionUpdated;
        public onTargetedCallback   OnObjectStartMove;
        public onRotating           OnObjectRotating;
        public onRotate             OnObjectRotated;
        public onTargetedCallback   OnObjectRepair;
        public onTargetedCallback   OnObjectCancel;
        public onTargetedCallback   OnObjectPlace;
        public onTargetedDataCallback OnObjectSelected;

        public onGetDataCallback    OnGetResourcesPerHour;
        public onDataCallback       OnObjectRepairData;

        public onTargetedReturnCallback onObjectCollect;
        public onTargetedReturnCallback OnObjectRepairing;
        public onTargetedReturnCallback OnHangarState;

        public onCallback OnInvalidLocation;
        public onCallback OnValidLocation;
        public onCallback OnUpgradeRank;

        public onCallback OnWorldUpdated;
        public onCallback OnCommandRankUpdated;
        public onCallback OnCommandRankUpdateFinished;
        public onCallback OnUpgradeCommandRankEntered;
        public onCallback OnInboxUpdated;

        public onResourcesUpdated OnResourcesUpdated;

        public onTargetedCallback OnShowRanges;
        public onTargetedCallback OnShowInvalidBuilds;
        public onTargetedCallback OnShowWarton;

        public onDataCallback OnHideRanges;
        public onDataCallback OnHideInvalidBuilds;
        public onDataCallback OnMechRepaired;

        public onCallback OnIdleEnded;
        public onCallback OnLeavingWorld;
        public onCallback OnLeaveWorld;
        public onCallback OnScreenOpened;
        public onTargetedCallback OnRepair;
        public onCallback OnObjectReclicked;
        public onCallback OnHideInbox;

        public onCallback OnSetStartingLayer;
        public onCallback OnStartRepair;
        public onCallback OnNewItemsUpdated;
        public onDataCallback OnWallCameraMove;

        public onTargetedDataCallback OnGetBeamReflectors;
        public onTargetedDataCallback OnGetBeamSources;

        /// <summary>
        /// The static helpers may be called before Init or after Dispose; in that case they return
        /// without effect.
        /// </summary>
        public static void idleEnded()
        {
            if (instance != null)
            {
                if (instance.OnIdleEnded != null)
                {
                    instance.OnIdleEnded();
                }
            }
        }

        public void hideRanges(bool final)
        {
            // final is boxed to object to fit onDataCallback; unlike the static helpers, this
            // method needs an instance reference.
            if (OnHideRanges != null)
                OnHideRanges(final);
        }

        public static void worldUpdated()
        {
            if (instance != null)
            {
                if (instance.OnWorldUpdated != null)
                {
                    instance.OnWorldUpdated();
                }
            }
        }

        public static void commandRankUpdated()
        {
            if (instance != null)
            {
                if (instance.OnCommandRankUpdated != null)
                {
                    instance.OnCommandRankUpdated();
                }
            }
        }

        public static void leavingWorld()
        {
            // Marks the grid as disposing before any listener runs, and does so even when no
            // dispatcher instance exists.
            WorldGrid.instance.Disposing = true;
            if (instance != null)
            {
                if (instance.OnLeavingWorld != null)
                {
                    instance.OnLeavingWorld();
                }
            }
            
        }

        public static void leaveWorld()
        {
            if (instance != null)
            {
                if (instance.OnLeaveWorld != null)
                {
                    instance.OnLeaveWorld();
                }
            }
        }

        public static void onCommandRankUpdateFinished()
        {
            if (instance != null)
            {
                if (instance.OnCommandRankUpdateFinished != null)
                {
                    instance.OnCommandRankUpdateFinished();
                }
            }
        }

        public static void onScreenOpened()
        {
            if (instance != null)
            {
                if (instance.OnScreenOpened != null)
                {
                    instance.OnScreenOpened();
                }
            }
        }

        public static void setStartingLayer()
        {
            if (instance != null)
            {
                if (instance.OnSetStartingLayer != null)
                {
                    instance.OnSetStartingLayer();
                }
            }
        }

        public static void inboxUpdated(object inboxData)
        {
            // Listeners hear about the inbox only when addToInboxData returns true for the new
            // data.
            if (UserSerialization.addToInboxData(inboxData))
            {
                if (instance != null)
                {
                    if (instance.OnInboxUpdated != null)
                    {
                        instance.OnInboxUpdated();
                    }
                }
            }            
        }    
    }
}
