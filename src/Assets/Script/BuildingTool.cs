/*
 * Declares BuildingTool, whose Cancel method has an empty body.
 */
using UnityEngine;

namespace Assets.Script
{
    class BuildingTool
    {
        public void Cancel()
        {

        }
    
    }

}
