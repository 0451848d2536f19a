/*
 * Pairs a camera with a float time value as one serializable record.
 */
using System;
using UnityEngine;

namespace DALVERO.Lightning
{
    [Serializable]
    public class LightningSegment
    {
        public Camera cam;
        public float time;
    }
}
