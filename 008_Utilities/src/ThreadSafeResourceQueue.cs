using System.Collections.Generic;
using Base3DWrappers;

namespace Utilities
{
    /// <summary>
    /// Locked pool of scratch matrices and vectors for code that runs on loading threads, where
    /// the per-thread GlobalTempValues cannot be used. A fetched object holds whatever it last
    /// held; Release hands it back for reuse.
    /// </summary>
    public class ThreadSafeResourceQueue
    {
        public static readonly ThreadSafeResourceQueue Instance = new ThreadSafeResourceQueue();

        private readonly Stack<MatrixClass> Matrices = new Stack<MatrixClass>();
        private readonly Stack<Vector3Class> Vectors = new Stack<Vector3Class>();

        public MatrixClass GetMatrix()
        {
            lock (Matrices)
            {
                return Matrices.Count > 0 ? Matrices.Pop() : MatrixClass.CreateFromIdentity();
            }
        }

        public Vector3Class GetVector3()
        {
            lock (Vectors)
            {
                return Vectors.Count > 0 ? Vectors.Pop() : Vector3Class.Create();
            }
        }

        public void Release(MatrixClass Matrix)
        {
            lock (Matrices)
            {
                Matrices.Push(Matrix);
            }
        }

        public void Release(Vector3Class Vector)
        {
            lock (Vectors)
            {
                Vectors.Push(Vector);
            }
        }
    }
}
