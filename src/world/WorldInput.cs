/*
 * Turns per-frame touch or mouse input into single-press and two-finger gesture callbacks for
 * world interaction. update must be called once per frame; it counts active contacts, then routes
 * to the single-touch path (start, move, end or cancel) or the twin path (pinch distance and
 * rotation projected onto the ground plane, or the scroll wheel on non-handheld devices). State
 * carried between frames decides which callback fires, such as whether a press or twin gesture is
 * active and the last distance and angle. WorldCamera.instance is told each frame whether a single
 * or double hold is in progress.
 */
using UnityEngine;
using utils;

namespace world
{
    public class WorldInput
    {
        public delegate void InputCallback(Vector3 pos);
        /// <summary>
        /// Single-press callbacks get screen positions; OnEnd receives the last position seen while
        /// held, and OnCancel receives Vector3.zero.
        /// </summary>
        public InputCallback OnStart;
        public InputCallback OnMove;
        public InputCallback OnEnd;
        public InputCallback OnCancel;

        /// <summary>
        /// OnTwinUpdate gets the distance change in x (or the negated scroll delta on mouse
        /// devices) and the angle change in radians in y; OnTwinEnd carries the remaining contact
        /// count in z.
        /// </summary>
        public InputCallback OnTwinStart;
        public InputCallback OnTwinUpdate;
        public InputCallback OnTwinEnd;

        private Vector3 m_lastSinglePosition;
        private float m_twinDistance;
        private float m_twinAngle = -1;
        private bool m_singleDown = false;
        private bool m_twinDown = false;
        private bool m_touchDevice;
        private bool m_rotateStarted = false;
        private Vector2 m_lastTwinPosition;

        private WorldInput()
        {
            // Handheld devices read Input.touches; every other device type uses mouse button 0 and
            // the scroll wheel.
            m_touchDevice = SystemInfo.deviceType == DeviceType.Handheld ? true : false;
        }

        static public WorldInput instance = null;

        static public void Init()
        {
            instance = new WorldInput();
        }

        static public void Dispose()
        {
            // Init must have run first, since instance is dereferenced without a check.
            instance.dispose();
            instance = null;
        }

        private void dispose()
        {
        }

        public void update(float time)
        {
            int numTouches = 0;
            if (m_touchDevice)
            {
                numTouches = Input.touchCount;
            }
            else
            {
                if(Input.GetMouseButton(0)) numTouches = 1;
            }

            // doubleHeld is cleared at the start of every frame and set again only by an active
            // two-finger update. Three or more touches match no branch, so press and twin state
            // are left as they were.
            if (WorldCamera.instance != null) WorldCamera.instance.doubleHeld(false);

            if (numTouches == 1)
            {
                bool valid = true;
                Vector3 pos = getSingleTouchPosition(ref valid);
                if(valid)
                {
                    // endTwinTouch runs on every valid one-contact and every zero-contact frame,
                    // not only when a twin gesture was active, so OnTwinEnd handlers see it
                    // repeatedly.
                    endTwinTouch(pos, numTouches);
                    if (WorldCamera.instance != null) WorldCamera.instance.singleHeld(true);
                    updateSingleTouch(pos);
                }
                else
                {
                    // A canceled single touch ends the twin gesture with a count of zero and
                    // leaves any single press held.
                    endTwinTouch(Vector3.zero, 0);
                }
            }
            else if (numTouches == 2)
            {
                endSingleTouch(false);
                updateTwinTouch();
            }
            else if (numTouches == 0)
            {
                // Releasing all contacts counts as a click and reports OnEnd with the last held
                // position, whereas going to two contacts cancels the press.
                endSingleTouch(true);
                endTwinTouch(Vector3.zero, numTouches);
            }

            // Mouse devices never report two contacts, so the scroll wheel is polled here on every
            // frame.
            if(!m_touchDevice)
            {
                updateTwinTouch();
            }
        }

        private Vector3 getSingleTouchPosition(ref bool valid)
        {
            if(m_touchDevice)
            {
                // A canceled touch still returns its position; the caller decides from valid.
                if(Input.touches[0].phase == TouchPhase.Canceled)
                {
                    valid = false;
                }

                Vector2 pos = Input.touches[0].position;
                return new Vector3(pos.x, pos.y, 0);
            }
            else
            {
                return Input.mousePosition;
            }
        }

        private void endSingleTouch(bool click)
        {
            if(m_singleDown)
            {
                m_singleDown = false;

                if (WorldCamera.instance != null) WorldCamera.instance.singleHeld(false);

                if(click)
                {
                    if (OnEnd != null) OnEnd(m_lastSinglePosition);
                }
                else
                {
                    if (OnCancel != null) OnCancel(Vector3.zero);
                }
            }
        }

        private void endTwinTouch(Vector3 pos, int numTouches)
        {
            m_twinDown = false;
            m_rotateStarted = false;
            if (OnTwinEnd != null)
            {
                pos.z = numTouches;
                OnTwinEnd(pos);
            }
        }

        private void updateSingleTouch(Vector3 pos)
        {
            m_lastSinglePosition = pos;
            if (!m_singleDown)
            {
                object obj = null;
                // The press begins only when NGUIUtils.hit returns false for this position;
                // otherwise it stays not-down and the check repeats on each later frame of the
                // same hold.
                if(!utils.NGUIUtils.hit(pos, ref obj))
                {
                    m_singleDown = true;
                    if (OnStart != null) OnStart(pos);
                }
            }
            else
            {
                if (OnMove != null) OnMove(pos);
            }
        }

        private void updateTwinTouch()
        {
            // With neither twin callback set, nothing is tracked and m_twinDown is never set.
            if (OnTwinUpdate != null || OnTwinStart != null)
            {
                if(!m_touchDevice)
                {
                    float delta = Input.GetAxis("Mouse ScrollWheel");
                    if(delta != 0)
                    {
                        // On mouse devices update has already reset m_twinDown this frame, so each
                        // scrolling frame fires OnTwinStart before OnTwinUpdate; a wheel delta of
                        // 0.1 is reported as x = -0.1.
                        if (!m_twinDown && OnTwinStart != null) OnTwinStart(Vector3.zero);
                        if (OnTwinUpdate != null) OnTwinUpdate(new Vector3(-delta, 0, 0));

                    }
                }
                else
                {
                    // If either finger is canceled, the gesture ends with the surviving finger's
                    // position and a count of 1, or zero and 0, and m_twinDown is not set.
                    if(Input.touches[0].phase == TouchPhase.Canceled || Input.touches[1].phase == TouchPhase.Canceled)
                    {
                        Vector3 pos = Vector3.zero;
                        int num = 0;
                        if(Input.touches[0].phase != TouchPhase.Canceled)
                        {
                            num ++;
                            pos = Input.touches[0].position;
                        }
                        else if(Input.touches[1].phase != TouchPhase.Canceled)
                        {
                            num ++;
                            pos = Input.touches[1].position;
                        }
                        endTwinTouch(pos, num);
                        return;
                    }

                    if (WorldCamera.instance != null) WorldCamera.instance.doubleHeld(true);

                    // Both touches are projected to ground points, and distance and angle are
                    // measured in the x/z plane, with the angle from atan2(z, x) in radians.
                    Vector3 pos1 = GroundUtils.getGroundPosition(Input.touches[0].position);
                    Vector3 pos2 = GroundUtils.getGroundPosition(Input.touches[1].position);

                    Vector2 p1 = new Vector2(pos1.x, pos1.z);
                    Vector2 p2 = new Vector2(pos2.x, pos2.z);

                    float dist = Vector2.Distance(p1, p2);

                    Vector3 dir = pos2 - pos1;
                    float angle = Mathf.Atan2(dir.z, dir.x);

                    // The first frame captures the baseline, so its deltas are zero.
                    if (!m_twinDown)
                    {
                        m_twinDistance = dist;
                        m_twinAngle = angle;
                        if (OnTwinStart != null) OnTwinStart(Vector3.zero);
                    }

                    // Positive when fingers pinch together: baseline 4 and current 5 gives -1.
                    float deltaDist = m_twinDistance - dist;
                    float deltaAngle = Mathf.DeltaAngle(m_twinAngle * Mathf.Rad2Deg, angle * Mathf.Rad2Deg) * Mathf.Deg2Rad;
                    // Until the twist from the baseline captured at start exceeds 0.5 radians
                    // (about 28.6 degrees), y is reported as 0; once crossed, the baseline moves
                    // to the current angle so no sudden turn is sent.
                    if(!m_rotateStarted)
                    {
                        if(Mathf.Abs(deltaAngle) > 0.5f)
                        {
                            m_rotateStarted = true;
                            m_twinAngle = angle;
                        }
                        deltaAngle = 0;
                    }
                    else
                    {
                        // Once rotating, the sign is previous minus current, and DeltaAngle wraps
                        // across 180 degrees: previous 179 and current -179 degrees gives -2
                        // degrees, about -0.035 radians.
                        deltaAngle = Mathf.DeltaAngle(angle * Mathf.Rad2Deg, m_twinAngle * Mathf.Rad2Deg) * Mathf.Deg2Rad;
                    }

                    if (deltaDist != 0 || deltaAngle != 0)
                    {
                        if (OnTwinUpdate != null) OnTwinUpdate(new Vector3(deltaDist, deltaAngle, 0));

                        pos1 = GroundUtils.getGroundPosition(Input.touches[0].position);
                        pos2 = GroundUtils.getGroundPosition(Input.touches[1].position);
                        //如果不是每一帧中，通过该位置更新，在多点触摸的情况下将视角定住，会发生角度跳动
                        p1.Set(pos1.x, pos1.z);
                        p2.Set(pos2.x, pos2.z);
                        m_twinDistance = Vector2.Distance(p1, p2);

                        if (m_rotateStarted)
                        {
                            dir = pos2 - pos1;
                            m_twinAngle = Mathf.Atan2(dir.z, dir.x);
                        }
                    }
                    else
                    {
                        // With no change the distance baseline still follows the fingers, but the
                        // angle does so only once rotation has begun, so the dead zone measures
                        // total twist since the start.
                        m_twinDistance = dist;
                        if (m_rotateStarted)
                        {
                            m_twinAngle = angle;
                        }
                    }
                }
                // Set on both device types whenever a twin callback exists; on mouse devices
                // update resets it again next frame.
                m_twinDown = true;
            }
        }
    }
}
