/*
 * Holds one riff: a sound name and an optional animation, read from and written to a binary
 * stream. Init loads several copies of the sound so that repeated plays can cycle through them.
 * Play stops the previous copy and starts the next one with the avatar's pan and volume. Stop,
 * UpdateVolume and Dispose act on the copies loaded by Init.
 */
using GameObjects;
using System.IO;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity;

namespace GameObjectCollections.CharacterController
{
	public class RiffInfo
	{
		private enum SoundModes
		{
			None = 0,
			Position = 1,
			Pan = 2,
		}
		/// <summary>
		/// Always Pan, so only the Pan branches in Init and Play run.
		/// </summary>
		private static SoundModes SoundMode { get { return SoundModes.Pan; } }
		public EntityNameStruct SoundName = new EntityNameStruct();
		public int[] LoadedSounds = null;
		public AnimationInfo AniInfo = new AnimationInfo();
		int LastPlayed = -1;
		public RiffInfo()
		{ 
		}
		public void Init(GameInstance GameInstance, RockAvatar Avatar, int CopyCount)
		{
			// If the name is not valid, LoadedSounds stays null and Play and Dispose then return
			// at once.
			if (!SoundName.IsValid(GameInstance, GameItemTypes.Sound))
			{
				// WE SHOULD HAVE A SOUND TO PLAY! >:(
				return;
			}
			string SoundFileName = SoundName.GetFile(GameInstance, GameItemTypes.Sound);
			int[] tempSoundArray = new int[CopyCount];
			for (int i = 0; i < CopyCount; i++)
			{
				switch (SoundMode)
				{
					case SoundModes.None:
						tempSoundArray[i] = GameInstance.SoundPlayer.LoadSound(SoundFileName);
						break;
					case SoundModes.Position:
						tempSoundArray[i] = GameInstance.SoundPlayer.LoadSound(SoundFileName, Avatar.CharacterNode.Position);
						break;
					case SoundModes.Pan:
						tempSoundArray[i] = GameInstance.SoundPlayer.LoadSound(SoundFileName);
						GameInstance.SoundPlayer.SetSoundPan(tempSoundArray[i], Avatar.Pan);
						break;
				}
				// Each copy is prepped after loading, and again after each stop, before the next
				// ResetSound and PlaySound.
				GameInstance.SoundPlayer.PrepSound(tempSoundArray[i]);
			}
			// The field is set only after every copy has been loaded.
			LoadedSounds = tempSoundArray;
			if (AniInfo.IsValid(GameInstance))
			{
				Avatar.CharacterNode.LoadAnimationIntoMemory(AniInfo.Animation);
			}
		}
		public void Play(GameInstance GameInstance, RockAvatar Avatar)
		{
			if (LoadedSounds == null)
			{
				return;
			}
			if (LastPlayed >= 0)
			{
				GameInstance.SoundPlayer.StopSound(LoadedSounds[LastPlayed]);
				GameInstance.SoundPlayer.PrepSound(LoadedSounds[LastPlayed]);
			}
			// Cycles through the copies starting from LastPlayed of -1; with three copies, plays
			// use 0, 1, 2, 0, and so on.
			LastPlayed = (LastPlayed + 1) % LoadedSounds.Length;
			if (SoundMode == SoundModes.Pan)
			{
				GameInstance.SoundPlayer.SetSoundPan(LoadedSounds[LastPlayed], Avatar.Pan);
			}
			GameInstance.SoundPlayer.SetSoundVolume(LoadedSounds[LastPlayed], Avatar.Volume);
			GameInstance.SoundPlayer.ResetSound(LoadedSounds[LastPlayed]);
			GameInstance.SoundPlayer.PlaySound(LoadedSounds[LastPlayed], false, false);
			if (AniInfo.IsValid(GameInstance))
			{
				Avatar.CharacterNode.LoadForegroundAnimation(AniInfo, 0.1f, 0.2f, true);
			}
		}
		public void Dispose(GameInstance GameInstance)
		{
			if (LoadedSounds == null)
			{
				return;
			}
			int[] TempArray = LoadedSounds;
			// The field is cleared before freeing, so later calls to Play see null and do nothing.
			LoadedSounds = null;
			foreach (int tempsound in TempArray)
			{
				GameInstance.SoundPlayer.FreeSound(tempsound);
			}

		}

		internal void Stop(GameInstance GameInstance)
		{
			if (LastPlayed >= 0)
			{
				GameInstance.SoundPlayer.StopSound(LoadedSounds[LastPlayed]);
				GameInstance.SoundPlayer.PrepSound(LoadedSounds[LastPlayed]);
				LastPlayed = -1;
			}
		}

		/// <summary>
		/// Reads the fields in the same order Write writes them, so the two must stay in step.
		/// </summary>
		public RiffInfo(GameInstance GameInstance, BinaryReader breader)
		{
			SoundName = new EntityNameStruct(breader);
			AniInfo = new AnimationInfo(GameInstance, breader);
		}
		public void Write(BinaryWriter bwriter)
		{
			SoundName.Write(bwriter);
			AniInfo.Write(bwriter);
		}

		public void UpdateVolume(GameInstance GameInstance, float volume)
		{
			if (LastPlayed >= 0)
			{
				GameInstance.SoundPlayer.SetSoundVolume(LoadedSounds[LastPlayed], volume);
			}
		}
	}
}
