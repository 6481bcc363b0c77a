/*
 * Each frame, turns the object to match the main camera's rotation, after first rotating its up
 * axis onto Normal.
 */
using UnityEngine;
namespace Assets.Script
{
    public class FaceToCamera : MonoBehaviour
    {
        public Vector3 Normal = Vector3.up;
        Camera m_Camera;
        Quaternion direction;
        void Start()
        {
            direction = Quaternion.FromToRotation(Vector3.up, Normal);
            m_Camera = Camera.main;
        }

        private void Update()
        {
            transform.rotation = m_Camera.transform.rotation*direction;
        }
    }
}
