/*
 * Builds and holds the band's avatars, each wrapping an animated body created by name, and passes
 * the shared loop time to the loop machine singleton. One constructor builds four avatars from
 * parallel tables indexed by slot. The other restores them from a binary stream in the order Write
 * produces: the count, then each avatar's name followed by its data, then the loop time. Draw and
 * Animate forward each frame to every avatar's character node. Dispose nulls the array, so later
 * calls to the other methods would throw.
 */
using GameObjects;
using GameObjects.Entity;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody;
using MadMan3D.Definitions.MadShaders;
using Base3DWrappers;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body;
using System.IO;

namespace GameObjectCollections.CharacterController
{
    public class AvatarCollection
    {
        private GameInstance GameInstance;

        public RockAvatar[] Avatars;

        /// <summary>
        /// These accessors assume the four-slot layout; a stream-loaded collection with fewer
        /// avatars throws IndexOutOfRange on the missing slots.
        /// </summary>
        public RockAvatar Guitar1_Avatar { get { return Avatars[0]; } }
        public RockAvatar Guitar2_Avatar { get { return Avatars[1]; } }
        public RockAvatar Bass_Avatar { get { return Avatars[2]; } }
        public RockAvatar Drums_Avatar { get { return Avatars[3]; } }                

        public float LoopTime = 2.6f;
        /// <summary>
        /// Init copies LoopTime into the singleton, so it must run once the value is final; both
        /// constructors call it last.
        /// </summary>
        void Init()
        {            
            AvatarLoopMachine.Instance.LoopTime = LoopTime;
        }

        /// <summary>
        /// AniBodyNames, RATypes and Positions are parallel tables where index i gives the body
        /// name, avatar type and start position of avatar i, e.g. slot 2 is the bass at (0, 0, -3).
        /// </summary>
        GameObjects.EntityNameStruct[] AniBodyNames = new EntityNameStruct[]{
            new EntityNameStruct("avatar_guitar1", null),
            new EntityNameStruct("avatar_guitar2", null),
            new EntityNameStruct("avatar_bass", null),
            new EntityNameStruct("avatar_drummer", null)};

        RockAvatarTypes[] RATypes = new RockAvatarTypes[]{
            RockAvatarTypes.Guitar, RockAvatarTypes.Guitar2, RockAvatarTypes.Bass, RockAvatarTypes.Drums};

        Vector3Class[] Positions = new Vector3Class[]{
            Vector3Class.Create(0, 0, 0),
            Vector3Class.Create(0, 0, 3),
            Vector3Class.Create(0, 0, -3),
            Vector3Class.Create(-3, 0, 0)};

        public AvatarCollection(GameInstance GameInstance)
        {            
            this.GameInstance = GameInstance;

            // The fixed count of four must match all three tables, or the loop indexes past them.
            Avatars = new RockAvatar[4];
            for (int iLoop = 0; iLoop < Avatars.Length; iLoop++)
            {
                GameAnimatedBody AniBody
                    = (GameAnimatedBody)GameObject.Create(
                    GameInstance, GameItemTypes.GameObject, AniBodyNames[iLoop]);
                Avatars[iLoop] = new RockAvatar(GameInstance, AniBody, RATypes[iLoop]);
                // The name is kept on the avatar so Write can store it ahead of the avatar's own
                // data.
                Avatars[iLoop].ItemName = AniBodyNames[iLoop];
                Avatars[iLoop].SetPosition(Positions[iLoop]);
            }

            Init();
        }

        public AvatarCollection(GameInstance GameInstance, BinaryReader breader)
        {            
            this.GameInstance = GameInstance;

            Avatars = new RockAvatar[breader.ReadInt32()];
            for (int iLoop = 0; iLoop < Avatars.Length; iLoop++)
            {                
                // Arguments are evaluated left to right, so the name is read from the stream
                // before the avatar constructor reads its data, matching Write's order.
                Avatars[iLoop] = new RockAvatar(GameInstance, breader, new EntityNameStruct(breader));
            }

            // LoopTime is written after every avatar, so it can only be read once the loop has
            // finished.
            LoopTime = breader.ReadSingle();

            Init();
        }

        public void Write(BinaryWriter bwriter)
        {
            bwriter.Write(Avatars.Length);
            for (int iLoop = 0; iLoop < Avatars.Length; iLoop++)
            {
                Avatars[iLoop].ItemName.Write(bwriter);
                Avatars[iLoop].Write(bwriter);
            }

            bwriter.Write(LoopTime);
        }

        public void Draw(DrawOrder Level)
        {
            for (int iLoop = 0; iLoop < Avatars.Length; iLoop++)
            {
                GameBody Body = Avatars[iLoop].CharacterNode;                
                Body.Draw(Level);
            }
        }

        public void Animate(float SecondsElapsed)
        {
            for (int iLoop = 0; iLoop < Avatars.Length; iLoop++)
            {
                Avatars[iLoop].CharacterNode.Animate(SecondsElapsed);
            }
        }

        public void Dispose()
        {
            for (int iLoop = 0; iLoop < Avatars.Length; iLoop++)
            {
                Avatars[iLoop].Dispose();
            }

            Avatars = null;
        }
    }
}
