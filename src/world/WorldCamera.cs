/*
 * Drives the main Unity camera from three values: a world-space focus point, a zoom distance and a
 * temporary yaw offset. It keeps the focus inside ConstraintRect and the zoom between the
 * configured limits. Input calls (updatePos, updateTwin, singleHeld, doubleHeld) change these
 * values at once through damp, which slows motion to a stop as it pushes past a boundary, and they
 * also record momentum. The per-frame update lets momentum decay, springs any overshoot back into
 * range, relaxes rotation and extra height toward zero, and calls updateView only when something
 * changed. updateView turns this state into the camera transform and notifies the UI; Init creates
 * the single shared instance and Dispose tears it down along with the shake effect.
 */
using UnityEngine;

namespace world
{
    /// <summary>
    /// Wraps all behaviour for the camera to position itself off a valid origin and be constrained to valid boundaries.
    /// </summary>
    public class WorldCamera
    {
        /// <summary>
        /// Pan bounds shared by every instance: x and width limit the focus X, while y and height
        /// limit the focus Z; panning past them is damped, and update pulls the focus back inside.
        /// </summary>
        public static Rect ConstraintRect;

        /// <summary>
        /// Fixed rotation copied from the main camera at construction; updateView combines it with
        /// m_height to get the view direction and the base offset.
        /// </summary>
        private Matrix4x4 m_editorRotation;
        /// <summary>
        /// Translation backwards along local forward by the configured height, chosen by whether
        /// the screen is widescreen.
        /// </summary>
        private Matrix4x4 m_height;
        private Vector3 m_position;
        /// <summary>
        /// Pan velocity: updatePos stores it while a single touch is held, and update applies and
        /// decays it after release.
        /// </summary>
        private Vector3 m_currentDelta;

        private float m_zoom;
        private float m_minZoom;
        private float m_maxZoom;

        /// <summary>
        /// Zoom velocity set by updateTwin during a two-finger hold and decayed by update once the
        /// hold ends.
        /// </summary>
        private float m_currentZoom;
        /// <summary>
        /// Yaw offset in degrees around the focus, softly limited to ±45 and relaxed back to zero
        /// whenever no two-finger hold is active.
        /// </summary>
        private float m_rotate;

        private float m_additionalHeight;
        private float m_additionalLift;
        /// <summary>
        /// Lift target; updateView adds (dest - lift), so the term starts at zero when
        /// AdditionalLift is set and grows toward the set value while update decays
        /// m_additionalLift.
        /// </summary>
        private float m_additionalLiftDest;

        private bool m_singleHeld;
        private bool m_doubleHeld;

        protected WorldCamera()
        {
            //Set local variables
            m_position = new Vector3(6, 0, 6);
            m_currentDelta = Vector3.zero;

            // The zoom limits must be read before setInitialHeight, which interpolates between
            // them.
            m_minZoom = settings.Settings.CameraMinZoom;
            m_maxZoom = settings.Settings.CameraMaxZoom;

            setInitialHeight();

            //Set up matrixes and position
            m_editorRotation = Matrix4x4.TRS(Vector3.zero, Camera.main.transform.rotation, Vector3.one);
            if(settings.ClientSettings.isWideScreen())
                m_height = Matrix4x4.TRS(Vector3.forward * -settings.Settings.CameraHeightWidescreen, Quaternion.identity, Vector3.one);
            else
                m_height = Matrix4x4.TRS(Vector3.forward * -settings.Settings.CameraHeight, Quaternion.identity, Vector3.one);

            //Init shake   
            combat.Shake.Init();

            // Applies the initial state to the camera; a zero delta moves nothing but still runs
            // updateView.
            updatePos(Vector3.zero);
        }
        public static WorldCamera instance = null;
        public static void Init()
        {
            instance = new WorldCamera();
        }
        public static void Dispose()
        {
            if (instance != null)
            {
                // Ends the shake effect started in the constructor before the shared instance is
                // dropped.
                instance.dispose();
                instance = null;
            }
        }

        private void dispose()
        {
            combat.Shake.Dispose();
        }

        public void setInitialHeight()
        {
            float percent = settings.Settings.CameraStartingZoom;
            if (settings.ClientSettings.isWideScreen())
                percent = settings.Settings.CameraStartingZoomWideScreen;
            // Linear interpolation between the zoom limits; for example, min 10, max 30 and 0.25
            // give 15.
            m_zoom = m_minZoom + (m_maxZoom - m_minZoom) * percent;
        }

        /// <summary>
        /// Updates the camera with the particular postion data for input from to fingers on the touch screen.
        /// </summary>
        public void updateTwin(Vector3 pos)
        {
            if (m_doubleHeld)
            {
                // A second finger cancels pan momentum so the view stops sliding while pinching.
                m_currentDelta *= 0;
            }

            float zoomDelta = pos.x;
            if (zoomDelta != 0)
            {
                zoomDelta *= Input.touchSupported ? settings.Settings.CameraZoomSensitivity : settings.Settings.CameraZoomMouseSensitivity;
                // During a hold, the latest scaled zoom becomes momentum, which update keeps
                // applying after release.
                if (m_doubleHeld) m_currentZoom = zoomDelta;
                zoom(zoomDelta);
            }

            float rotDelta = pos.y;
            if (rotDelta != 0)
            {
                // Rotation arrives in radians and is stored in degrees, the unit RotateAround
                // expects.
                rotDelta *= Mathf.Rad2Deg;
                rotate(rotDelta);
            }

            updateView();
        }

        /// <summary>
        /// Notify the camera that a single touch is being held or not. It is used to calculate when a single touch is first
        /// selected, to operate a position move with no velocity.
        /// </summary>
        public void singleHeld(bool h)
        {
            // Only the change from not held to held clears momentum, so a fresh drag starts from
            // rest.
            if (!m_singleHeld && h) m_currentDelta = Vector2.zero;
            m_singleHeld = h;
        }

        public void doubleHeld(bool h)
        {
            m_doubleHeld = h;
            if (m_doubleHeld) m_currentZoom = 0;
        }

        public void updatePos(Vector3 delta)
        {
            // Zero deltas are ignored so that a still finger does not erase the velocity of its
            // last movement.
            if (m_singleHeld && delta != Vector3.zero) 
            {
                m_currentDelta = delta;
            }

            move(delta);
            updateView();
        }

        public Vector3 Position { get { return m_position; } }
        public float Zoom { get { return m_zoom; } }
        public float AdditionalHeight { set { m_additionalHeight = value; } }

        public float AdditionalLift
        {
            set
            {
                m_additionalLift = value;
                m_additionalLiftDest = value;
            }
        }


        /// <summary>
        /// Set the position of the camera with the defined zoom.
        /// </summary>
        public virtual void setPosition(Vector3 pos, float zoom)
        {
            m_position = pos;
            m_zoom = zoom;

            updateView();
        }

        /// <summary>
        /// Set the position of the camera without affecting the zoom.
        /// </summary>
        public virtual void setPosition(Vector3 pos)
        {
            m_position = pos;
            updateView();
        }

        public void setRotate(float amount)
        {
            m_rotate = amount;
        }

        private void move(Vector3 delta)
        {
            // damp receives the position after the move. Worked case: X range 0 to 10, position 13
            // and delta 1 give destination 12 and overshoot 2, so damper is 1 - 2/5 = 0.6 and the
            // position becomes 12.4. Once the destination is 5 or more units past the edge,
            // movement stops.
            m_position.x -= damp(m_position.x - delta.x, delta.x, ConstraintRect.x, ConstraintRect.x + ConstraintRect.width, 5);
            m_position.z -= damp(m_position.z - delta.z, delta.z, ConstraintRect.y, ConstraintRect.y + ConstraintRect.height, 5);
        }

        private void zoom(float delta)
        {
            // Same easing for zoom, but the border is CameraZoomMinBuffer when the current zoom is
            // negative and CameraZoomMaxBuffer otherwise, not chosen by which limit is crossed.
            m_zoom += damp(m_zoom + delta, delta, m_minZoom, m_maxZoom, m_zoom < 0 ? settings.Settings.CameraZoomMinBuffer : settings.Settings.CameraZoomMaxBuffer);
        }

        private void rotate(float delta)
        {
            // Rotation eases to a stop 10 degrees beyond ±45.
            m_rotate -= damp(m_rotate - delta, delta, -45, 45, 10);
        }

        /// <summary>
        /// Clears both holds and both momentums; rotation, extra height and lift still relax in
        /// update.
        /// </summary>
        public void stop()
        {
            m_singleHeld = false;
            m_doubleHeld = false;

            m_currentDelta = Vector2.zero;
            m_currentZoom = 0;
        }

        public virtual void update(float time)
        {
            bool updatedView = false;

            if (!m_singleHeld)
            {
                // Momentum loses 10% per call and is left alone once its length is 0.01 or less.
                if (m_currentDelta.magnitude > .01f)
                {
                    m_currentDelta *= .9f;
                    move(m_currentDelta);
                    updatedView = true;
                }

                Vector3 snapPos = Vector3.zero;
                snapPos.x = returnPosDelta(m_position.x, ConstraintRect.x, ConstraintRect.x + ConstraintRect.width);
                snapPos.z = returnPosDelta(m_position.z, ConstraintRect.y, ConstraintRect.y + ConstraintRect.height);
                // Moves back a tenth of the overshoot per call, so recovery slows near the edge;
                // momentum is halved so it cannot keep pushing outward.
                if (snapPos.magnitude > .01f)
                {
                    m_currentDelta *= .5f;
                    m_position -= snapPos * .1f;
                    updatedView = true;
                }
            }

            if (!m_doubleHeld)
            {
                if (m_currentZoom != 0)
                {
                    // Zoom momentum loses a quarter per call and is zeroed below 0.01.
                    m_currentZoom *= .75f;
                    zoom(m_currentZoom);
                    updatedView = true;

                    if (Mathf.Abs(m_currentZoom) < .01f)
                        m_currentZoom = 0;
                }

                float snapZoom = returnPosDelta(m_zoom, m_minZoom, m_maxZoom);
                if (Mathf.Abs(snapZoom) > .01f)
                {
                    // Zoom overshoot also recovers a tenth per call.
                    m_zoom -= snapZoom * .1f;
                    updatedView = true;
                }

                // Rotation has no hard stop: whenever two fingers are not held, it decays by 10%
                // per call until it is zeroed below 0.01.
                if (m_rotate != 0)
                {
                    m_rotate *= .9f;
                    if (Mathf.Abs(m_rotate) < .01f)
                        m_rotate = 0;
                    updatedView = true;
                }
            }

            if (m_additionalHeight != 0)
            {
                m_additionalHeight *= .95f;
                // The test is not on the absolute value, so a negative value is cleared on the
                // next update.
                if (m_additionalHeight < .01f)
                    m_additionalHeight = 0;
                updatedView = true;
            }

            if (m_additionalLift != 0)
            {
                m_additionalLift *= .95f;
                // Resetting both values together returns the (dest - lift) term in updateView to
                // zero.
                if (m_additionalLift < .01f)
                {
                    m_additionalLift = 0;
                    m_additionalLiftDest = 0;
                }

                updatedView = true;
            }

            if (updatedView)
                updateView();

            // Process any shake effect
            combat.Shake.process(time);
        }

        /// <summary>
        /// Returns the share of delta to apply. With default 1, returnPosDelta yields 1 inside
        /// [min, max] and the signed overshoot outside it. The size of the overshoot divided by
        /// border is clamped to [0, 1] and inverted, so motion fades linearly from full at the edge
        /// to none border units beyond it. An overshoot of exactly 1 is treated like the inside
        /// case.
        /// </summary>
        private float damp(float dest, float delta, float min, float max, float border)
        {
            float damper = Mathf.Abs(returnPosDelta(dest, min, max, 1));
            if (damper != 1)
            {
                damper = Mathf.Clamp(damper / border, 0, 1);
                damper = 1 - damper;
            }

            return delta * damper;
        }

        /// <summary>
        /// Signed distance by which pos lies above max (positive) or below min (negative); within
        /// range it returns def, which is 0 for snapping and 1 for damp.
        /// </summary>
        private float returnPosDelta(float pos, float min, float max, float def = 0)
        {
            if (pos > max)
            {
                return pos - max;
            }

            if (pos < min)
            {
                return pos - min;
            }

            return def;
        }

        /// <summary>
        /// Zoom as a fraction of the range after clamping; for example, limits 10 to 30 with zoom
        /// 35 give 1.
        /// </summary>
        private float zoomPercent()
        {
            float zoomed = Mathf.Clamp(m_zoom, m_minZoom, m_maxZoom);
            float size = m_maxZoom - m_minZoom;
            float dist = zoomed - m_minZoom;
            return dist / size;
        }

        private void updateView()
        {
            // Rotation times height offset: dir becomes the rotated forward axis and pos the
            // height offset expressed in rotated space.
            Matrix4x4 matrix = m_editorRotation;
            matrix *= m_height;

            Vector3 dir = matrix.MultiplyVector(Vector3.forward);
            Vector3 pos = matrix.MultiplyPoint(Vector3.zero);

            //Update position
            Vector3 delta = dir * (m_zoom + m_additionalHeight + (m_additionalLiftDest - m_additionalLift));
            // Backs away from the focus along the view direction by the zoom plus extra height and
            // the lift term.
            pos -= delta;


            //Set master position of rig
            Vector3 newPos = m_position + pos;
            Transform camera = Camera.main.transform;

            float dist = Vector3.Distance(newPos, camera.position);
            // Transform writes and the UI notification are skipped when the camera moved less than
            // 0.001 and no rotation applies. A nonzero rotation always rewrites, because
            // RotateAround is applied again to the freshly reset rotation.
            if (dist > 0.001f || m_rotate != 0)
            {
                camera.position = newPos;
                camera.rotation = Quaternion.LookRotation(dir);
                if (m_rotate != 0)
                {
                    // Orbits the focus point about the world up axis by m_rotate degrees, after
                    // position and look direction were set from the unrotated state.
                    camera.RotateAround(m_position, Vector3.up, m_rotate);
                }

                if (UI.UIDispatcher.Instance != null)
                {
                    if (UI.UIDispatcher.Instance.OnViewChanged != null)
                        UI.UIDispatcher.Instance.OnViewChanged();
                }
            }
        }
    }
}
