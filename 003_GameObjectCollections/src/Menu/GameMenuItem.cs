using System;
using System.Collections.Generic;
using System.Linq;
using MadMan3D.Definitions;
using Base3DWrappers;
using GameObjects;
using Utilities;

namespace GameObjectCollections.Menu
{
  /// <summary>
  /// A single item in the pause menu.
  /// </summary>
  public class GameMenuItem
  {
    /// <summary>
    /// The display states of a menu item.
    /// </summary>
    public enum States
    {
      /// <summary>
      /// The default running state.
      /// </summary>
      Standard,
      /// <summary>
      /// The cursor is positioned over this menu item and it is locked.
      /// </summary>
      Highlighted_Locked,
      /// <summary>
      /// The cursor is positioned over this menu item and it is not locked.
      /// </summary>
      Highlighted_Unlocked,
      /// <summary>
      /// This state has no case in Render and draws only texture 0, the same as Standard.
      /// </summary>
      Highlighted_ExtraTex
    }
    GameInstance GameInstance;
    /// <summary>
    /// This value is static, so changing the language affects every menu item at once. A null or
    /// empty value selects the default positions and sizes.
    /// </summary>
    static public string LocalizedString = null;
    /// <summary>
    /// The position of the cursor while it is positioned over this item.
    /// </summary>
    public Vector2Class CursorPosition = new Vector2Class(0, 0);
    /// <summary>
    /// Whether or not this item is locked.
    /// </summary>
    public bool Locked;
    /// <summary>
    /// Whether or not this item is a visible part of the menu.
    /// </summary>
    public bool Disabled;
    /// <summary>
    /// If \ref Pulsate is \c TRUE, this specifies the maximum expansion during a pulsate.
    /// </summary>
    public float MaxPulsate = 1.3f;
    /// <summary>
    /// Whether or not this item is symbolized by a pulsating texture.
    /// </summary>
    public bool Pulsate;
    /// <summary>
    /// If \ref Pulsate is \c TRUE, this specifies the time in seconds of one pulsate animation loop.
    /// </summary>
    public float PulsateInterval = 3;
    float PulsateTimer;
    /// <summary>
    /// The name identifying this item.
    /// </summary>
    public string Name;
    /// <summary>
    /// There are four texture slots: 0 is the background block, 1 is the default texture drawn last
    /// when locked, 2 is the lock/unlock bar and 3 is the cursor.
    /// </summary>
    Vector2Class[] DefaultTexturePositions = new Vector2Class[4];
    Vector2Class[] DefaultTextureSizes = new Vector2Class[4];
    /// <summary>
    /// The names of the specific textures.
    /// </summary>
    public string[] TextureNames = new string[4];
    /// <summary>
    /// Texture position lookup grouped according to current localization.
    /// </summary>
    public Dictionary<string, Vector2Class[]> LocalizedTexturePositions = new Dictionary<string, Vector2Class[]>();
    /// <summary>
    /// Texture size lookup grouped according to current localization.
    /// </summary>    
    public Dictionary<string, Vector2Class[]> LocalizedTextureSizes = new Dictionary<string, Vector2Class[]>();
    /// <summary>
    /// Ids of the textures.
    /// </summary>
    public int[] Textures = new int[] { -1, -1, -1, -1 };
    /// <summary>
    /// The state of this menu item, based on user input.
    /// </summary>
    public States State;

    public GameMenuItem(GameInstance GameInstance)
    {
      this.GameInstance = GameInstance;
    }
    /// <summary>
    /// Accessor for \ref LocalizedTextureSizes.
    /// </summary>
    public Vector2Class[] TextureSizes
    {
      get
      {
        if (string.IsNullOrEmpty(LocalizedString))
          return DefaultTextureSizes;
        else
        {
          // The first time a language is requested, its entry is filled with copies of the
          // defaults. Slots with no default get (1, 1). Editing the result afterwards never
          // changes the defaults.
          if (!LocalizedTextureSizes.ContainsKey(LocalizedString))
          {
            LocalizedTextureSizes[LocalizedString] = new Vector2Class[DefaultTextureSizes.Length];
            for (int i = 0; i < DefaultTextureSizes.Length; i++)
            {
              if (DefaultTextureSizes[i] == null)
                LocalizedTextureSizes[LocalizedString][i] = new Vector2Class(1, 1);
              else
                LocalizedTextureSizes[LocalizedString][i] = new Vector2Class(DefaultTextureSizes[i]);
            }
          }
          return LocalizedTextureSizes[LocalizedString];
        }
      }
    }
    /// <summary>
    /// Accessor for \ref LocalizedTexturePositions.
    /// </summary>
    public Vector2Class[] TexturePositions
    {
      get
      {
        if (string.IsNullOrEmpty(LocalizedString))
          return DefaultTexturePositions;
        else
        {
          // As with sizes, missing languages are copied from the defaults, and empty slots become
          // (1, 1).
          if (!LocalizedTexturePositions.ContainsKey(LocalizedString))
          {
            LocalizedTexturePositions[LocalizedString] = new Vector2Class[DefaultTexturePositions.Length];
            for (int i = 0; i < DefaultTexturePositions.Length; i++)
            {
              if (DefaultTexturePositions[i] == null)
                LocalizedTexturePositions[LocalizedString][i] = new Vector2Class(1, 1);
              else
                LocalizedTexturePositions[LocalizedString][i] = new Vector2Class(DefaultTexturePositions[i]);
            }
          }
          return LocalizedTexturePositions[LocalizedString];
        }
      }
    }

    /// <summary>
    /// Advances the animation timer by the movement elapsed since last frame.
    /// </summary>
    /// <param name="SecondsElapsed">The seconds elapsed since the last frame update.</param>
    public void Animate(float SecondsElapsed)
    {
      if (!Pulsate)
        return;
      PulsateTimer += SecondsElapsed;
      // The loop keeps the timer within (0, PulsateInterval]. PulsateInterval must be positive, or
      // this loop never ends.
      while (PulsateTimer > PulsateInterval)
        PulsateTimer -= PulsateInterval;
    }
    static MatrixClass RenderMatrix = MatrixClass.Create();

    /// <summary>
    /// Renders the \ref State to the specified shader.
    /// </summary>
    /// <param name="Shader">The shader to which to render.</param>
    public void Render(MadMan3D.Definitions.MadShaders.ShaderInfo Shader)
    {
      if (Disabled)
        return;
      switch (State)
      {
        // The order of drawing matters. Slot 2 and slot 3 are drawn with a grey tint, the tint is
        // reset to white, and then slot 1 is drawn on top of everything.
        case States.Highlighted_Locked:
          //background block.
          Render(Shader, 0, Pulsate);
          //the lock bar
          Shader.MaterialStruct.Diffuse.SetValue(128, 128, 128);
          Render(Shader, 2, false);
          //the cursor
          Render(Shader, 3, false);
          //restore default render settings
          Shader.MaterialStruct.Diffuse.SetValue(255, 255, 255);
          //the default texture renders after all the others.
          Render(Shader, 1, false);
          break;
        case States.Highlighted_Unlocked:
          //background block
          Render(Shader, 0, Pulsate);
          //the unlock bar.
          Render(Shader, 2, Pulsate);
          //the cursor
          Render(Shader, 3, false);
          break;
        case States.Standard:
          Render(Shader, 0, false);
          break;
        default:
          Render(Shader, 0, false);
          break;
      }
    }

    private void Render(MadMan3D.Definitions.MadShaders.ShaderInfo Shader, int index, bool Pulsate)
    {
      Shader.BaseTextureID = Textures[index];
      // A slot holding -1 has no loaded texture, so it is skipped.
      if (Shader.BaseTextureID < 0)//whatever this shader was, it has no texture to use.
        return;
      if (Pulsate)
      {
        // The scale moves between 1 and MaxPulsate. With 1.3 and a 3 s interval, it is 1.15 at
        // t=0, peaks at 1.3 at t=0.75 s, and drops to 1 at t=2.25 s.
        float f = 1 + (MaxPulsate - 1) * (0.5f + 0.5f * FloatMath.Sin(2 * FloatMath.PI * PulsateTimer / PulsateInterval));
        GlobalTempValues.RenderThread.TempMatrix_1.SetAs_Scaling(f * TextureSizes[index].X, f * TextureSizes[index].Y, 1);
      }
      else
        GlobalTempValues.RenderThread.TempMatrix_1.SetAs_Scaling(TextureSizes[index].X, TextureSizes[index].Y, 1);
      GlobalTempValues.RenderThread.TempMatrix_2.SetAs_Translation(TexturePositions[index].X, TexturePositions[index].Y, 0);
      // The scale is applied before the translation, so the size is not applied to the position.
      RenderMatrix.SetAs_Multiply(GlobalTempValues.RenderThread.TempMatrix_1, GlobalTempValues.RenderThread.TempMatrix_2);
      GameInstance.RenderController.Render(Shader, RenderMatrix);
      // The texture id is reset so that later draws with this shader do not reuse this item's
      // texture.
      Shader.BaseTextureID = -1;
    }

    /// <summary>
    /// releases all of this item's textures from their texture slots.
    /// </summary>
    public void Dispose()
    {
      for (int i = 0; i < TextureNames.Length; i++)
      {
        if (!string.IsNullOrEmpty(TextureNames[i]))
        {
          // A slot is freed only if it has a texture name. It is then marked -1 so Render skips
          // it.
          GameInstance.RenderController.FreeTexture(Textures[i]);
          Textures[i] = -1;
        }
      }
    }

    #region Serialization
    public GameMenuItem(GameInstance GameInstance, System.IO.BinaryReader breader)
    {
      this.GameInstance = GameInstance;
      Name = breader.ReadString();
      Utilities.SerialUtilities.ReadVector2(breader, CursorPosition);
      for (int i = 0; i < TextureNames.Length; i++)
      {
        // Each of the four slots starts with a flag that says whether a name, position and size
        // follow. This must match the order used in Write.
        if (breader.ReadBoolean())
        {
          TextureNames[i] = breader.ReadString();
          DefaultTexturePositions[i] = Utilities.SerialUtilities.ReadVector2(breader);
          DefaultTextureSizes[i] = Utilities.SerialUtilities.ReadVector2(breader);
          string s = TextureNames[i];
          Textures[i] = GameInstance.RenderController.LoadStandardTexture(ref s);
        }
      }
      Pulsate = breader.ReadBoolean();
      // The interval and the maximum expansion are stored only when Pulsate is set. Otherwise they
      // keep their field defaults of 3 and 1.3.
      if (Pulsate)
      {
        PulsateInterval = breader.ReadSingle();
        MaxPulsate = breader.ReadSingle();
      }
      int count = breader.ReadInt32();
      for (int i = 0; i < count; i++)
      {
        string s = breader.ReadString();
        LocalizedTexturePositions[s] = Utilities.SerialUtilities.ReadVector2Array(breader);
      }
      count = breader.ReadInt32();
      for (int i = 0; i < count; i++)
      {
        string s = breader.ReadString();
        LocalizedTextureSizes[s] = Utilities.SerialUtilities.ReadVector2Array(breader);
      }
    }
    public void Write(System.IO.BinaryWriter bwriter)
    {
      bwriter.Write(Name);
      Utilities.SerialUtilities.Write(bwriter, CursorPosition);
      for (int i = 0; i < TextureNames.Length; i++)
      {
        // The presence flag is based on the default position, so a slot with a position must also
        // have a name and a size for the write to succeed.
        if (DefaultTexturePositions[i] == null)
          bwriter.Write(false);
        else
        {
          bwriter.Write(true);
          bwriter.Write(TextureNames[i]);
          Utilities.SerialUtilities.Write(bwriter, DefaultTexturePositions[i]);
          Utilities.SerialUtilities.Write(bwriter, DefaultTextureSizes[i]);
        }
      }
      bwriter.Write(Pulsate);
      if (Pulsate)
      {
        bwriter.Write(PulsateInterval);
        bwriter.Write(MaxPulsate);
      }
      // The localized tables are written with their language keys, including any entries created
      // by reading TexturePositions or TextureSizes.
      bwriter.Write(LocalizedTexturePositions.Count);
      foreach (string s in LocalizedTexturePositions.Keys)
      {
        bwriter.Write(s);
        Utilities.SerialUtilities.Write(bwriter, LocalizedTexturePositions[s]);
      }
      bwriter.Write(LocalizedTextureSizes.Count);
      foreach (string s in LocalizedTextureSizes.Keys)
      {
        bwriter.Write(s);
        Utilities.SerialUtilities.Write(bwriter, LocalizedTextureSizes[s]);
      }
    }
    #endregion
  }
}
