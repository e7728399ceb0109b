/*
 * Lays out a string into lines that fit a box and draws it letter by letter as textured quads over
 * an optional background. PrepText stores the layout inputs, loads the font and calls
 * SetupSpacing. SetupSpacing walks the characters and builds LineText, a list of letter indices
 * for each line with -1 for spaces, along with horizontal centring offsets for each line and a
 * vertical offset. RenderText then draws the background and every line from that stored state, so
 * PrepText must run before it. Fonts and background textures are loaded once, cached by name, and
 * freed in Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Base3DWrappers;
using MadMan3D.Definitions.MadMesh;
using MadMan3D.Definitions.MadShaders;
using MadMan3D.Definitions.MadFont;
using Utilities;

namespace GameObjects.Text {
public class GameTextManager {
	/// <summary>
	/// Each entry is half the unused width of that line, used to centre it horizontally when
	/// Indent_X is set.
	/// </summary>
	private ExtendableArray<float> LineXOffsets = new ExtendableArray<float>(50);
	private float LineYOffset;
	
	private Vector2Class Cursor = new Vector2Class();
	
	/// <summary>
	/// One inner array of letter indices per laid-out line. Index -1 marks a space; newlines are
	/// not stored.
	/// </summary>
	private ExtendableArray<ExtendableArray<int>> LineText;
	
	private ExtendableArray<int> SubWord = new ExtendableArray<int>(50);
	private ExtendableArray<int> TempWord_A = new ExtendableArray<int>(50);
	private ExtendableArray<int> TempWord_B = new ExtendableArray<int>(50);
	
	private ExtendableArray<int> CurrentWord = new ExtendableArray<int>(50);
	
	
	
	private int AddWord(int line, FontInfo CurrentFontInfo, Vector2Class Size, Vector2Class LetterSize, ExtendableArray<int> Word, float WordLength) {
		return AddWord(line, CurrentFontInfo, Size, LetterSize, Word, WordLength, false);
	}
	
	/// <summary>
	/// Places a word at the cursor and returns the line it ended on. While the word overflows the
	/// width, the leading letters that fit stay on this line and the rest moves to a new line. If
	/// nothing fits and the cursor is mid-line, the empty part is added and the whole word moves
	/// down. If nothing fits even at the line start, the remainder is placed whole and overflows.
	/// </summary>
	private int AddWord(int line, FontInfo CurrentFontInfo, Vector2Class Size, Vector2Class LetterSize, ExtendableArray<int> Word, float WordLength, bool CantNewline) {
		bool TempWordActivated = false;
		
		while (Cursor.X + WordLength > Size.X) { // word is too long to fit on the line
			if (CantNewline) {
				throw new Exception("Text Logic Error kjzhu9i");
			}
			
			// Copies the word once so that splitting works on TempWord_A and not on the caller's
			// array, which may be CurrentWord.
			if (!TempWordActivated) {
				TempWordActivated = true;
				TempWord_A.Clear();
				TempWord_A.AddRange(Word);
			}
			
			
			float SubWordLength = 0;
			SubWord.Clear();
			int i=0;
			// This loop always leaves at least the last letter for the next line. If not even one
			// letter fits on an empty line, the rest of the word is placed there whole.
			while (i<TempWord_A.Count-1 && Cursor.X + SubWordLength + GetLetterSpacing(CurrentFontInfo, LetterSize, TempWord_A[i]) < Size.X) {
				SubWordLength += GetLetterSpacing(CurrentFontInfo, LetterSize, TempWord_A[i]);
				
				SubWord.Add(TempWord_A[i]);
				
				++i;
			}
			
			if (i == 0 && Cursor.X == 0) {
				break;
			}
			
			// The part chosen fits by construction, so this nested call never splits again.
			AddWord(line, CurrentFontInfo, Size, LetterSize, SubWord, SubWordLength);
			WordLength -= SubWordLength;
			
			
			TempWord_B.Clear();
			for (int j=i; j < TempWord_A.Count; ++j) {
				TempWord_B.Add(TempWord_A[j]);
			}
			
			// Swapping the buffers makes the remainder the new TempWord_A without allocating.
			var Swap = TempWord_A;
			TempWord_A = TempWord_B;
			TempWord_B = Swap;
			
			
			line = Newline(line, Size, LetterSize);
			
			Word = TempWord_A;
		}
		
		if (Word.Count > 0) {
			Cursor.X += WordLength;
			LineText[line].AddRange(Word);
		}
		
		
		// Centres the text block vertically. Example: box height 100, letter height 20, cursor on
		// the second line (Y = 20) → -(100 - 40) / 2 = -30, moving the text down by half the spare
		// height.
		if (Cursor.Y < Size.Y) {
			LineYOffset = -(Size.Y - (Cursor.Y + LetterSize.Y)) / 2;
		} else {
			LineYOffset = 0;
		}
		
		
		return line;
	}
	
	/// <summary>
	/// Reuses an inner array that is still held in the backing store past Count and allocates only
	/// when that slot is beyond the end or null.
	/// </summary>
	private void AddLine() {
		if (LineText.BaseArray.Length == LineText.Count || LineText.BaseArray[LineText.Count] == null) {
			LineText.Add(new ExtendableArray<int>(50));
		} else {
			LineText.SetLength(LineText.Count + 1);
			LineText[LineText.Count - 1].Clear();
		}
	}
	
	
	/// <summary>
	/// Closes the current line by storing its centring offset, for example width 200 with 150 used
	/// → 25, then opens a new line and moves the cursor down one letter height.
	/// </summary>
	private int Newline(int line, Vector2Class Size, Vector2Class LetterSize) {
		LineXOffsets[line] = (Size.X - Cursor.X) / 2;
		
		AddLine();
		LineXOffsets.Add(0);
		
		++line;
		
		Cursor.Y += LetterSize.Y;
		Cursor.X = 0;
		
		return line;
	}
	
	/// <summary>
	/// Builds the layout from scratch. Letters gather into CurrentWord; a space or newline flushes
	/// the word through AddWord. After each character, a word that would overflow forces a line
	/// break before the word is placed.
	/// </summary>
	private void SetupSpacing(FontInfo CurrentFontInfo, string Text, Vector2Class Size, Vector2Class LetterSize) {
		LineXOffsets.Clear();
		LineText.Clear();
		LineYOffset = 0;
		
		int line = 0;
		AddLine();
		LineXOffsets.Add(0);
		
		Cursor.SetValue(0.0f, 0.0f);
		
		CurrentWord.Clear();
		float CurrentWordLength = 0.0f;
		
		foreach (char ch in Text) {
			int Letter = this.GetLetter(CurrentFontInfo, ch);
			float LetterSpacing = GetLetterSpacing(CurrentFontInfo, LetterSize, Letter);
			
			
			if (Letter == -1) { // space
				line = AddWord(line, CurrentFontInfo, Size, LetterSize, CurrentWord, CurrentWordLength);
				LineText[line].Add(-1);
				Cursor.X += LetterSpacing;
				
				CurrentWord.Clear();
				CurrentWordLength = 0.0f;
				
			} else if (Letter == -2) { // \n
				line = AddWord(line, CurrentFontInfo, Size, LetterSize, CurrentWord, CurrentWordLength);
				line = Newline(line, Size, LetterSize);
				
				CurrentWord.Clear();
				CurrentWordLength = 0.0f;
				
			} else { // normal char
				CurrentWord.Add(Letter);
				
				CurrentWordLength += LetterSpacing;
			}
			
			
			// Breaks only if the line already holds something, so a word that is too long on an
			// empty line is left for AddWord to split. A trailing space marker is dropped first.
			if ((LineText[line].Count > 0) && (Cursor.X + CurrentWordLength > Size.X)) {
				if (LineText[line][LineText[line].Count - 1] < 0) {
					LineText[line].RemoveAt(LineText[line].Count - 1);
				}
				
				line = Newline(line, Size, LetterSize);
			}
			
		}
		
		if (CurrentWord.Count > 0) {
			line = AddWord(line, CurrentFontInfo, Size, LetterSize, CurrentWord, CurrentWordLength);
		}
		
		
		// The last line is never closed by Newline, so its centring offset is set here.
		LineXOffsets[line] = (Size.X - Cursor.X) / 2;
	}
	
	
	
	
	
	
	
	
	
	//// Managment
	
	private Dictionary<EntityNameStruct, KeyValuePair<FontInfo, int>> LoadedFonts = new Dictionary<EntityNameStruct, KeyValuePair<FontInfo, int>>();
	private Dictionary<string, int> LoadedTextures = new Dictionary<string, int>();
	
	private GameInstance GameInstance;
	
	public GameTextManager(GameInstance GameInstance) {
		this.GameInstance = GameInstance;
		
		LetterShader = new ShaderInfo();
		LetterShader.Effect = StandardShaders.Font;
		LetterShader.LightingOn = false;
		LetterShader.MaterialStruct.Diffuse.SetAs_Red();
		LetterShader.MeshPrimitive = MadPrimitives.texture;
		LetterShader.Pass = 0;
		LetterShader.ZBuffer = ZBuffer.Yes_Write;
		LetterShader.CurrentLetter = -1;
		LetterShader.AlphabetSize = -1;
		LetterShader.Initialize(GameInstance.RenderController);
		LetterShader.AlphaTest = 0.0f;
		LetterShader.CullMode = CullMode.Front_Face;
		LetterShader.AlphaBlend = true;
		
		
		
		BackgroundShader = new ShaderInfo();
		BackgroundShader.Effect = StandardShaders.StandardMaterial;
		BackgroundShader.LightingOn = false;
		BackgroundShader.MaterialStruct.Diffuse.SetAs_White();
		BackgroundShader.MeshPrimitive = MadPrimitives.texture;
		BackgroundShader.Pass = 0;
		BackgroundShader.CullMode = CullMode.Front_Face;
		BackgroundShader.ZBuffer = ZBuffer.Yes_Write;
		BackgroundShader.Initialize(GameInstance.RenderController);
		
		// Fills the backing store with ten inner arrays and then empties the list, so that AddLine
		// reuses them.
		LineText = new ExtendableArray<ExtendableArray<int>>(10);
		for (int i=0; i<LineText.BaseArray.Length; i++) {
			LineText.Add(new ExtendableArray<int> (50));
		}
		LineText.Clear();
	}
	
	
	private static MatrixClass RenderWorld = MatrixClass.Create();
	private static Vector2Class RenderCursor = new Vector2Class();
	
	/// <summary>
	/// Scales a unit quad to Size and centres it at Location + (w/2, -h/2), treating Location as
	/// the top-left corner with Y pointing up.
	/// </summary>
	private void BackgroundRender(Vector2Class Location, Vector2Class Size, int TextureID) {
		GlobalTempValues.RenderThread.TempMatrix_1.SetAs_Scaling(Size.X, Size.Y, 1.0f);
		GlobalTempValues.RenderThread.TempMatrix_2.SetAs_Translation(Location.X + Size.X / 2, Location.Y - Size.Y / 2, 0.0f);
		
		RenderWorld.SetAs_Multiply(GlobalTempValues.RenderThread.TempMatrix_1, GlobalTempValues.RenderThread.TempMatrix_2);
		
		this.BackgroundShader.BaseTextureID = TextureID;
		
		this.BackgroundShader.AlphaTest = 0.1f;
		this.BackgroundShader.AlphaBlend = true;
		
		this.GameInstance.RenderController.Render(BackgroundShader, RenderWorld);
	}
	
	public void RenderText(string Text, string BGTexture, EntityNameStruct FontName, Vector2Class TextLocation, Vector2Class TextSize, Vector2Class LetterSize, bool Indent_X, bool Indent_Y, ColorClass Color) {
		RenderText(Text, BGTexture, FontName, TextLocation, TextSize, TextLocation, TextSize, LetterSize, Indent_X, Indent_Y, Color);
	}
	
	public void RenderText(string Text, string BGTexture, EntityNameStruct FontName, Vector2Class BGLocation, Vector2Class BGSize, Vector2Class TextLocation, Vector2Class TextSize, Vector2Class LetterSize, bool Indent_X, bool Indent_Y, ColorClass Color) {
		PrepText(Text, BGTexture, FontName, BGLocation, BGSize, TextLocation, TextSize, LetterSize, Indent_X, Indent_Y, Color);
		RenderText();
	}
	
	public void RenderText_2Layer(string Text, string BGTexture, EntityNameStruct FontName, Vector2Class TextLocation, Vector2Class TextSize, Vector2Class LetterSize, bool Indent_X, bool Indent_Y, ColorClass Color_BG, ColorClass Color_FG, Vector2Class FGOffset) {
		RenderText_2Layer(Text, BGTexture, FontName, FontName, TextLocation, TextSize, TextLocation, TextSize, LetterSize, Indent_X, Indent_Y, Color_BG, Color_FG, FGOffset);
	}
	
	public void RenderText_2Layer(string Text, string BGTexture, EntityNameStruct FontNameBG, EntityNameStruct FontNameFG, Vector2Class TextLocation, Vector2Class TextSize, Vector2Class LetterSize, bool Indent_X, bool Indent_Y, ColorClass Color_BG, ColorClass Color_FG, Vector2Class FGOffset) {
		RenderText_2Layer(Text, BGTexture, FontNameBG, FontNameFG, TextLocation, TextSize, TextLocation, TextSize, LetterSize, Indent_X, Indent_Y, Color_BG, Color_FG, FGOffset);
	}
	
	/// <summary>
	/// Draws the background and the first layer in Color_BG, then redraws the same line layout in
	/// the second font and color, moved by FGOffset. The line breaks come from the first font's
	/// layout. LoadTextureName was cleared by the first RenderText, so the background is drawn
	/// once.
	/// </summary>
	public void RenderText_2Layer(string Text, string BGTexture, EntityNameStruct BGFontName, EntityNameStruct FGFontName, Vector2Class BGLocation, Vector2Class BGSize, Vector2Class TextLocation, Vector2Class TextSize, Vector2Class LetterSize, bool Indent_X, bool Indent_Y, ColorClass Color_BG, ColorClass Color_FG, Vector2Class FGOffset) {
		PrepText(Text, BGTexture, BGFontName, BGLocation, BGSize, TextLocation, TextSize, LetterSize, Indent_X, Indent_Y, Color_BG);
		RenderText();
		
		SetFont(FGFontName);
		
		TextRender_Location.SetAs_Add(TextLocation, FGOffset);
		this.LetterShader.MaterialStruct.Diffuse.SetValue(Color_FG);
		this.LetterShader.MaterialUpdate = true;
		RenderText();
	}
	
	private string LoadTextureName;
	private int BGTextureIndex = -1;
	
	private Vector2Class BGRender_Location = new Vector2Class();
	private Vector2Class BGRender_Size = new Vector2Class();
	private Vector2Class TextRender_Location = new Vector2Class();
	private Vector2Class TextRender_Size = new Vector2Class();
	private Vector2Class Render_LetterSize = new Vector2Class();
	private bool HasText = false;
	private bool Indent_X;
	private bool Indent_Y;
	
	/// <summary>
	/// Draws from the state left by PrepText. The background texture name is used up here, so a
	/// second call draws no background unless PrepText runs again.
	/// </summary>
	public void RenderText() {
		LetterShader.TextureUpdate = true;
		LetterShader.MaterialUpdate = true;
		
		if (!string.IsNullOrEmpty(LoadTextureName)) {
			if (!LoadedTextures.ContainsKey(LoadTextureName)) {
				LoadedTextures[LoadTextureName] = this.GameInstance.RenderController.LoadStandardTexture(ref LoadTextureName, 1);
			}
			
			BGTextureIndex = LoadedTextures[LoadTextureName];
			LoadTextureName = null;
		} else {
			BGTextureIndex = -1;
		}
		
		// Runs before the HasText check, so a background is drawn even for empty text.
		if (BGTextureIndex >= 0) {
			BackgroundRender(BGRender_Location, BGRender_Size, BGTextureIndex);
		}
		
		if (!HasText) {
			return;
		}
		
		
		if (!Indent_Y) {
			LineYOffset = 0;
		}
		// Starts half a letter right and down, because each quad is positioned by its centre.
		GlobalTempValues.RenderThread.TempVector2_1.SetValue(Render_LetterSize.X / 2, LineYOffset - Render_LetterSize.Y / 2);
		RenderCursor.SetAs_Add(TextRender_Location, GlobalTempValues.RenderThread.TempVector2_1);
		
		int LineXOffsetIndex = 0;
		
		for (int i=0; i < this.LineText.Count; i++) {
			var Line = LineText[i];
			
			if (Indent_X) {
				RenderCursor.X = TextRender_Location.X + LineXOffsets[LineXOffsetIndex] + Render_LetterSize.X / 2;
			} else {
				RenderCursor.X = TextRender_Location.X + Render_LetterSize.X / 2;
			}
			
			for (int j=0; j < Line.Count; j++) {
				int Letter = Line[j];
				
				if (Letter >= 0) { // Letter == -1 means a space
					this.LetterShader.CurrentLetter = Letter;
					
					GlobalTempValues.RenderThread.TempMatrix_1.SetAs_Scaling(Render_LetterSize.X, Render_LetterSize.Y, 1.0f);
					GlobalTempValues.RenderThread.TempMatrix_2.SetAs_Translation(RenderCursor.X, RenderCursor.Y, 0.0f);
					RenderWorld.SetAs_Multiply(GlobalTempValues.RenderThread.TempMatrix_1, GlobalTempValues.RenderThread.TempMatrix_2);
					
					this.GameInstance.RenderController.Render(LetterShader, RenderWorld);
					
					// After the first letter has sent texture and material, the later letters
					// update only their world matrix.
					LetterShader.AlphaUpdate = false;
					LetterShader.DepthTextureUpdate = false;
					LetterShader.AnimatedTextureUpdate = false;
					LetterShader.TextureUpdate = false;
					LetterShader.MaterialUpdate = false;
					LetterShader.InitialBoneUpdate = false;
					LetterShader.WorldUpdate = true;
					
				}
				
				// Spaces advance the cursor without being drawn.
				RenderCursor.X += GetLetterSpacing(this.CurrentFontInfo, Render_LetterSize, Letter);
				
			}
			
			
			RenderCursor.Y -= Render_LetterSize.Y;
			
			LineXOffsetIndex++;
		}
		
	}
	/// <summary>
	/// Frees every cached font and background texture. The shaders' texture IDs are set to -1
	/// before disposal.
	/// </summary>
	public void Dispose() {
		foreach (var FontInfo in this.LoadedFonts.Values) {
			this.GameInstance.RenderController.FreeTexture(FontInfo.Value);
		}
		foreach (int TextureIndex in this.LoadedTextures.Values) {
			this.GameInstance.RenderController.FreeTexture(TextureIndex);
		}
		
		this.LetterShader.BaseTextureID = -1;
		this.LetterShader.Dispose(GameInstance.RenderController);
		
		this.BackgroundShader.BaseTextureID = -1;
		this.BackgroundShader.Dispose(GameInstance.RenderController);
	}
	
	/// <summary>
	/// Letters use their font-specific width times the letter width; spaces and newlines use 0.3 of
	/// it, so a letter width of 20 gives a space 6 wide.
	/// </summary>
	private float GetLetterSpacing(FontInfo CurrentFontInfo, Vector2Class LetterSize, int Letter) { 
		if (Letter >= 0) {
			return CurrentFontInfo.FontSpacing[Letter] * LetterSize.X;
		} else {
			return 0.3f * LetterSize.X;	
		}
	}
	
	private ShaderInfo LetterShader;
	private ShaderInfo BackgroundShader;
	private FontInfo CurrentFontInfo;
	
	/// <summary>
	/// Converts a character to an index from AsciiAlphabetBegin; with a begin of 33, 'A' (65)
	/// becomes 32. Space and newline give -1 and -2 only when they fall outside the font range.
	/// Other characters outside the range are replaced by '?'.
	/// </summary>
	private int GetLetter(FontInfo CurrentFontInfo, char ch) {
		int Letter = ch;
		if ((Letter < CurrentFontInfo.AsciiAlphabetBegin) || (Letter > CurrentFontInfo.AsciiAlphabetEnd)) {
			if (ch == ' ') return -1;
			if (ch == '\n') return -2;
			
			Letter = 63; // '?';
		}
		Letter -= CurrentFontInfo.AsciiAlphabetBegin;
		return Letter;
	}
	
	public void PrepText(string Text, string BGTexture, EntityNameStruct FontName, Vector2Class TextLocation, Vector2Class TextSize, Vector2Class LetterSize, bool Indent_X, bool Indent_Y, ColorClass Color) {
		PrepText(Text, BGTexture, FontName, TextLocation, TextSize, TextLocation, TextSize, LetterSize, Indent_X, Indent_Y, Color);
	}
	
	/// <summary>
	/// Empty or null text clears HasText and returns before indent, font and color are stored. A
	/// later RenderText then draws only the background.
	/// </summary>
	public void PrepText(string Text, string BGTexture, EntityNameStruct FontName, Vector2Class BGLocation, Vector2Class BGSize, Vector2Class TextLocation, Vector2Class TextSize, Vector2Class LetterSize, bool Indent_X, bool Indent_Y, ColorClass Color) {
		BGRender_Location.SetValue(BGLocation);
		BGRender_Size.SetValue(BGSize);
		
		LoadTextureName = BGTexture;
		
		
		if (string.IsNullOrEmpty(Text)) {
			HasText = false;
			return;
		} else {
			// CRLF and lone CR become LF, so GetLetter sees a single newline character for each
			// break.
			Text = Text.Replace("\r\n", "\n");
			Text = Text.Replace("\r", "\n");
			
			HasText = true;
		}
		
		
		this.Indent_X = Indent_X;
		this.Indent_Y = Indent_Y;
		
		
		Render_LetterSize.SetValue(LetterSize);
		
		TextRender_Location.SetValue(TextLocation);
		TextRender_Size.SetValue(TextSize);
		
		
		SetFont(FontName);
		
		// The material is flagged for re-upload only when the color really changes.
		if (LetterShader.MaterialStruct.Diffuse != Color) {
			LetterShader.MaterialStruct.Diffuse.SetValue(Color);
			LetterShader.MaterialUpdate = true;
		}
		
		SetupSpacing(CurrentFontInfo, Text, TextSize, LetterSize);
		
		
		if (!Indent_Y) {
			LineYOffset = 0;
		}
	}
	
	
	/// <summary>
	/// On first use, reads the font file, builds a FontInfo and loads its texture, caching both
	/// under the name. Each call updates the letter shader's grid values. Example: a range of
	/// 33..126 gives an alphabet size of 94.
	/// </summary>
	private void SetFont(EntityNameStruct FontName) {
		if (!LoadedFonts.ContainsKey(FontName)) {
			string FontFilename = GameFileUtilities.GetItemFileName(FontName, GameItemTypes.Font, GameInstance); 
			BinaryReader breader = this.GameInstance.BinaryContentLoader.LoadContent(FontFilename);
			FontInfo Font = new FontInfo(breader);
			LoadedFonts[FontName] = new KeyValuePair<FontInfo, int>(Font, this.GameInstance.RenderController.LoadStandardTexture(ref Font.FontTexture, 1));
			breader.Close();
		}
		
		CurrentFontInfo = LoadedFonts[FontName].Key;
		
		LetterShader.AlphabetSize = 1 + CurrentFontInfo.AsciiAlphabetEnd - CurrentFontInfo.AsciiAlphabetBegin;
		LetterShader.Font_Columns = CurrentFontInfo.Columns;
		LetterShader.Font_LettersPerColumn = CurrentFontInfo.LettersPerColumn;
		LetterShader.Font_LowerOffset = CurrentFontInfo.Offset_Lower;
		LetterShader.Font_UpperOffset = CurrentFontInfo.Offset_Upper;
		
		if (LetterShader.BaseTextureID != LoadedFonts[FontName].Value) {
			LetterShader.BaseTextureID = LoadedFonts[FontName].Value;
			LetterShader.TextureUpdate = true;
		}
	}
}}
