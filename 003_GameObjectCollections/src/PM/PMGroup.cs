/*
 * A pool of identical particle machines, all created disabled and reused in turn. Each
 * IncrResetEnable call advances to the next machine, resets it, places it by position or by
 * connection, and enables it.
 */
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.ParticleMachine;
using GameObjects;
using GameObjects.Connections;
using GameObjects.Entity;
using Base3DWrappers;

namespace GameObjectCollections.PM
{
	public class PMGroup:BaseCollection
	{
		private int PMCount;
        private int CurrentIndex;
		public PMGroup(GameInstance GameInstance, EntityNameStruct PMName, int Count)
			: base(GameInstance)
		{
			PMCount = Count;
			// Count must be at least one, since both Incr methods take the index modulo PMCount.
			for (int i = 0; i < Count; i++)
			{
				AddObject(GameItemTypes.ParticleMachine, PMName);
				CollectionNodes[i].Enabled = false;
				CollectionNodes[i].AsParticleMachine.FlushParticlesOnNotVisible = false;
			}
		}

        public override CollectionTypes CollectionType
        {
            get { return CollectionTypes.PMGroup; }
        }

        private GameParticleMachine CurrentPM
        {
            get { return CollectionNodes[CurrentIndex].AsParticleMachine; }
        }

        public void IncrResetEnableMove(Vector3Class Positon)
        {
            // CurrentIndex starts at 0, so with three machines the first call uses machine 1, then
            // 2, then 0; a machine still running is reset when its turn comes round again.
            CurrentIndex = ((CurrentIndex + 1) % PMCount);
            CurrentPM.Reset();
            CurrentPM.SetPosition(Positon);
            CurrentPM.Enabled = true;
        }
        public void IncrResetEnableConnect(ConnectionSphere Connection, MatrixClass Offset)
        {
            CurrentIndex = ((CurrentIndex + 1) % PMCount);
            CurrentPM.Reset();
            CurrentPM.Connect(Connection,Offset);
            CurrentPM.Enabled = true;
        }

        /// <summary>
        /// If true, the Node is Updated, Animated, and Ticked, else not
        /// </summary>
        public override bool Enabled
        {
            get
            {
                return base.Enabled;
            }
            set
            {
                // Enabling the group switches every particle machine off, so none shows until an
                // Incr method enables one.
                if (base.Enabled == value) { return; }
                base.Enabled = value;
                if (value == true)
                {
                    for (int i = 0; i < CollectionNodes.Length; i++)
                    {
                        CollectionNodes[i].Enabled = false;
                    }
                }
            }
        }
    }
}
