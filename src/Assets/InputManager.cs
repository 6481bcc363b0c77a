/*
 * Casts a ray from the main camera through the mouse position, up to 1000 units, against one named
 * layer, and reports whether it hit.
 */
using UnityEngine;

namespace Assets
{
    internal class InputManager
    {
        public static bool GetMouseRaycastHit(string layer, out RaycastHit hit)
        {
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            int layerIndex = LayerMask.NameToLayer(layer);
            if (!Physics.Raycast(ray, out hit, 1000, 1 << layerIndex))
            {
                return false;
            }

            // On a hit, the ray is drawn in red in the Scene view.
            Debug.DrawLine(ray.origin, hit.point, Color.red);
            return true;
        }
    }
}
