using UnityEngine;

namespace Com.Norvotec.BioRunner
{  
    public class Sway : MonoBehaviour
    {
        const float INTENSITY = 3f;
        const float ADS_INTENSITY_MULTIPLIER = 0.2f;
        const float SMOOTH = 10f;

        /// <summary>
        /// When false, the mouse axes stay zero, so the target is the origin rotation and the
        /// object stays at rest. Nothing in this class assigns the flag.
        /// </summary>
        public bool isMine;

        Quaternion originRotation;

        private void Start()
        {
            // The rest rotation that every sway target is built from.
            originRotation = transform.localRotation;
        }

        private void Update()
        {
            if (Input.GetKey(Controls.aimDownSightKey))
            {
                isAiming = true;
            }
            else
            {
                isAiming = false;
            }

            updateSway();
        }

        bool isAiming = false;

        /// <summary>
        /// Each frame builds a target rotation from originRotation, offset by this frame's mouse
        /// movement, and lerps toward it. Once the mouse stops, the target is originRotation
        /// itself, so the object settles back.
        /// </summary>
        void updateSway()
        {
            float xMouse = 0;
            float yMouse = 0;

            if (isMine)
            {
                xMouse = Input.GetAxis("Mouse X");
                yMouse = Input.GetAxis("Mouse Y");
            }

            if (isAiming)
            {
                // Aiming scales the sway to 3 × 0.2 = 0.6 degrees per unit of mouse axis instead
                // of 3.
                Quaternion xAdjustments = Quaternion.AngleAxis(INTENSITY * ADS_INTENSITY_MULTIPLIER * xMouse, -Vector3.up);
                Quaternion yAdjustments = Quaternion.AngleAxis(INTENSITY * ADS_INTENSITY_MULTIPLIER * yMouse, Vector3.right);

                Quaternion targetRotation = originRotation * xAdjustments * yAdjustments;

                transform.localRotation = Quaternion.Lerp(transform.localRotation, targetRotation, Time.deltaTime * SMOOTH);
            }
            else
            {
                Quaternion xAdjustments = Quaternion.AngleAxis(INTENSITY * xMouse, -Vector3.up);
                Quaternion yAdjustments = Quaternion.AngleAxis(INTENSITY * yMouse, Vector3.right);

                Quaternion targetRotation = originRotation * xAdjustments * yAdjustments;

                // A factor of deltaTime × 10 closes about 17% of the gap per frame at 60 fps, so
                // sway lags the mouse slightly.
                transform.localRotation = Quaternion.Lerp(transform.localRotation, targetRotation, Time.deltaTime * SMOOTH);
            }
        }
    }
}
