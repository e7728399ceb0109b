/*
 * Holds shared scratch values: three static instances, one each for animation, rendering and
 * physics, each with its own preallocated 2D and 3D vectors, matrices and colors. Code can borrow
 * these instead of allocating new objects. Because each instance owns separate objects,
 * temporaries taken from one instance are never overwritten through another. The static flags,
 * counters, lock object and Random are shared by every caller.
 */
using System;

namespace Base3DWrappers
{
    public class GlobalTempValues
    {
        public static System.Random Random = new Random();
        public static bool GlobalLoadLock = false;
        public static int GlobalLoadLockSleepDuration = -1;

        public static bool GlobalTestBool = true;
        public static Object GlobalTestLockObject = new Object();
        public static int GlobalTestInt = -1;

        public GlobalTempValues()
        {

        }

        /// <summary>
        /// Each of these three instances builds its own set of Temp fields below, so no object is
        /// shared between them.
        /// </summary>
        public static GlobalTempValues AnimateThread = new GlobalTempValues();
        public static GlobalTempValues RenderThread = new GlobalTempValues();
        public static GlobalTempValues PhysicsThread = new GlobalTempValues();

        public Vector2Class TempVector2_1 = new Vector2Class(0, 0);
        public Vector2Class TempVector2_2 = new Vector2Class(0, 0);
        public Vector2Class TempVector2_3 = new Vector2Class(0, 0);
        
        public Vector3Class TempVector3_1 = Vector3Class.Create(0, 0, 0);
        public Vector3Class TempVector3_2 = Vector3Class.Create(0, 0, 0);
        public Vector3Class TempVector3_3 = Vector3Class.Create(0, 0, 0);

        public MatrixClass TempMatrix_1 = MatrixClass.CreateFromZero();
        public MatrixClass TempMatrix_2 = MatrixClass.CreateFromZero();
        public MatrixClass TempMatrix_3 = MatrixClass.CreateFromZero();
        public MatrixClass TempMatrix_4 = MatrixClass.CreateFromZero();

        public ColorClass TempColor_1 = new ColorClass();
        public ColorClass TempColor_2 = new ColorClass();
        public ColorClass TempColor_3 = new ColorClass();
    }
}
