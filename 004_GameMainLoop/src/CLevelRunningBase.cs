/*
 * Runs a level as a main-loop component, handling the frame update, rendering and controller
 * input. Begin resets menus, camera, lighting and pyro state, and it adds the shared switch
 * particle machines to the scene; End pauses the scene and removes them again. Each Animate
 * advances the trial timer, the automatic camera switch, the pyro countdown, then physics, the
 * scene and any open menus, while Render walks the render controller's numbered passes before
 * drawing overlays. Controller input goes first to that controller's sign-in menu, then to its
 * mini menu, and otherwise to the mapped player; an unmapped controller joins by pressing Start.
 * Static fields such as the switch particle machines, the trial timer, the tilt and whammy edge
 * state and the signing-in controller are shared by every instance.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Media;

using MadMan3D.Definitions.MadShaders;

using Base3DWrappers;
using GameObjects;
using GameObjects.Camera;
using GameObjects.Entity;
using GameObjects.Entity.PhysicsEntity;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.ParticleMachine;
using GameObjectCollections.CharacterController;
using GameObjectCollections;
using Utilities;
using MadMan3DPhysics;
using GameObjectCollections.Level;
#endregion


namespace GameMainLoop
{
public class LevelRunningBase: MainLoopComponent
{
/// <summary>
/// None keeps the level running; any other value makes Finished true, which ends this component.
/// </summary>
public enum Results {None, Paused}

public Results Result;

/// <summary>
/// Indexed by controller (0-3); while a flag is set, that controller's input goes to its menu
/// instead of its player.
/// </summary>
protected bool[] SignInMenuActive=new bool[4];
protected bool[] MiniMenuActive=new bool[4];
protected SignInCheck_Component[] SignInMenus;
protected MiniMenu[] MiniMenus;
protected static TrialTimer TrialTimer;

ShaderInfo ControlsHelpShader;
MatrixClass ControlsHelpWorld=MatrixClass.CreateFromIdentity();

/// <summary>
/// One particle machine per character slot, built by InitStatic; null also marks the static state
/// as not yet created, which Init checks.
/// </summary>
protected static List<GameParticleMachine> SwitchPMs=null;
/// <summary>
/// SwitchCameraTimer counts up in seconds, and once it passes this value Animate resets it and
/// picks a new random camera spot.
/// </summary>
static float SwitchCameraTime=15f;
float SwitchCameraTimer;
/// <summary>
/// Index into LightKeys that is kept across Begin calls, so a restarted level reapplies the last
/// chosen lighting preset.
/// </summary>
int LightKeyIndex=0;
string[] LightKeys=new string[] {"Default", "Colors", "Strobe", "Red_Green", "Bright", "Spotlights_white", "Cops", "red_room", "Paparazzi", "Comic", "UFO", "Rainbows", "Radioactive"};

protected const string PyroLights="Pyro";
protected SoundWrapper PyroSound;
protected bool PyroActive=false;
protected CameraShakeClass PyroCameraShake=new CameraShakeClass();
protected float PyroTimer=0f;
/// <summary>
/// Seconds the pyro light stays on after a tilt; Animate counts PyroTimer down from this value.
/// </summary>
static protected float PyroTime=3f;
protected GameObject PyroLight;

static int ProbeCount=10;


/// <summary>
/// Creates the four switch particle machines (disabled until a character joins) and the trial timer
/// that demo mode uses.
/// </summary>
public static void InitStatic(GameInstance GameInstance)
{
SwitchPMs=new List<GameParticleMachine>();
for(int g=0; g<4; g++) {
	SwitchPMs.Add((GameParticleMachine)GameObject.Create(GameInstance, GameItemTypes.ParticleMachine, new EntityNameStruct("AvatarSwitch")));
	SwitchPMs[g].Enabled=false;
}

TrialTimer=new TrialTimer();
TrialTimer.Init(GameInstance);

}

public override void Init(GameInstance GameInstance)
{
base.Init(GameInstance);

// Static state is created only on the first Init, and later instances reuse it.
if(SwitchPMs==null) {
	InitStatic(GameInstance);
}

// Four menus of each kind, one per controller index, matching the four-entry active-flag arrays.
MiniMenus=new MiniMenu[4];
SignInMenus=new SignInCheck_Component[4];
for(int f=0; f<MiniMenus.Length; f++) {
	MiniMenus[f]=new MiniMenu();
	MiniMenus[f].Init(GameInstance);
	SignInMenus[f]=new SignInCheck_Component();
	SignInMenus[f].Init(GameInstance);
}

PyroSound=new SoundWrapper(GameInstance, new EntityNameStruct("Exlposion_big"));
	
// Full-overlay controls help image: a textured XY panel drawn alpha blended, with lighting and the
// depth buffer off so it lies over the finished scene.
ControlsHelpShader=new ShaderInfo();
ControlsHelpShader.MeshPrimitive=MadMan3D.Definitions.MadMesh.MadPrimitives.TexturedPanel_XY;
ControlsHelpShader.BaseTextureName="controls_overlay";
ControlsHelpShader.AlphaBlend=true;
ControlsHelpShader.AlphaTest=0f;
ControlsHelpShader.CullMode=MadMan3D.Definitions.MadShaders.CullMode.CW;
ControlsHelpShader.Effect=MadMan3D.Definitions.MadShaders.StandardShaders.RenderSimple;
ControlsHelpShader.LightingOn=false;
ControlsHelpShader.MaterialStruct.Diffuse.SetAs_White();
ControlsHelpShader.ZBuffer=MadMan3D.Definitions.MadShaders.ZBuffer.Off;

ControlsHelpShader.Initialize(GameInstance.RenderController);

}

/// <summary>
/// Hysteresis thresholds on the right stick. Tilt turns on only above Y 0.9 and off only below 0.8,
/// so Y 0.85 keeps the previous state. Whammy turns on below X -0.3 and off above -0.1.
/// </summary>
static float TiltOn=.9f;
static float TiltOff=.8f;
static float WhammyOn=-.3f;
static float WhammyOff=-.1f;
/// <summary>
/// Last latched tilt and whammy state per controller, used to detect the off-to-on edge.
/// </summary>
static bool[] LastTilt=new bool[4];
static bool[] LastWhammy=new bool[4];

public virtual void FreshStart()
{
//override
}

/// <summary>
/// -1 means that no controller pressed Start to enter the level.
/// </summary>
public override void Begin()
{
Begin(-1);
}

protected CameraSpotTypes CurrentCameraSpot_Type=CameraSpotTypes.StageCenter;
protected int CurrentCameraSpot_Index=-1;
private List<CameraSpotTypes> RandomCameraBasket=new List<CameraSpotTypes>();
private int SwitchCamera_All_Index=-1;

/// <summary>
/// Moves the new character's particle machine to that character, restarts it and enables it; a
/// negative NewIndex, as passed on deactivation, does nothing.
/// </summary>
static void RunSwitchPM(int PreviousIndex, int NewIndex)
{
if(NewIndex>=0) {
	SwitchPMs[NewIndex].SetPosition(Running_Players[NewIndex].Position);
	SwitchPMs[NewIndex].Reset();
	SwitchPMs[NewIndex].Enabled=true;
}

}

public virtual void Begin(int StartPresser)
{
TrialTimer.Begin();

Result=Results.None;
GCUtilities.UnPauseScene(GameInstance);

// The pyro light is the first light named in the "Pyro" light grouping.
PyroLight=GameInstance.Scene[LightGroupings[PyroLights].LightNames[0]];


for(int f=0; f<MiniMenuActive.Length; f++) {
	MiniMenuActive[f]=false;
	SignInMenuActive[f]=false;
}

// A controller that entered with Start but has no character gets that Start press replayed, so it
// joins at once.
if(StartPresser>=0 && ControllerPlayerMap[StartPresser]<0) {
	ButtonDown(StartPresser, UserInputButtons.Start);
}

for(int f=0; f<SwitchPMs.Count; f++) {
	GameInstance.Scene.AddNode_Instant(SwitchPMs[f]);
}

for(int f=0; f<Running_Players.Length; f++) {
	Running_Players[f].ClearButtons();
}


// Blends to the first stage-center spot over 3 seconds. The index is set to -1 so that the next
// random switch cannot match the current spot.
GameInstance.Scene.CameraContainer.Timed_TotalTime=3f;
CameraSpots[CameraSpotTypes.StageCenter][0].Activate(GameInstance, false);
CurrentShadowCenter.SetValue(CameraSpots[CameraSpotTypes.StageCenter][0].ShadowCenter);
CurrentCameraSpot_Index=-1;
CurrentCameraSpot_Type=CameraSpotTypes.StageCenter;
SwitchCameraTimer=0;

PyroActive=false;

GCUtilities.SetLightGrouping(GameInstance, LightGroupings, LightKeys[LightKeyIndex]);

RockAvatar.PlayEnabled=true;
}

public override void End()
{
CameraContainer.SetRotFromVel=false;
RockAvatar.PlayEnabled=false;
GCUtilities.PauseScene(GameInstance);
AvatarLoopMachine.Instance.Reset();

for(int f=0; f<SwitchPMs.Count; f++) {
	GameInstance.Scene.RemoveNode(SwitchPMs[f]);
}
}

public override void Dispose()
{
}

/// <summary>
/// Order per frame: trial timer and camera timer, pyro countdown, release of collisions and their
/// post events, physics step, scene and avatar loop animation, open menus, and last
/// PreReleaseEvents.
/// </summary>
public override void Animate(float SecondsElapsed)
{
// In the demo version, an expired trial timer sets Result to Paused, so Finished turns true.
if(DemoVersion) {
	TrialTimer.Animate(SecondsElapsed);
	
	if(TrialTimer.Finished) {
		Result=Results.Paused;
	}
}

SwitchCameraTimer+=SecondsElapsed;
if(SwitchCameraTimer>SwitchCameraTime) {
	SwitchCameraTimer=0f;
	SwitchCamera(false);
}

// PyroActive stays true only while the timer is still positive. With PyroTime 3 and steps of 1/60
// s, that lasts about 180 frames, and then EndPyro switches the light off.
if(PyroActive) {
	PyroTimer-=SecondsElapsed;
	PyroActive=false;
	
	if(PyroTimer>0f) {
		PyroActive=true;
	}
	
	if(PyroActive==false) {
		EndPyro();
	}
}

if(TimeProbe) {
	Utilities.TimeProbe.start("LR_PreAnimate");
}

GameInstance.Scene.ReleaseCollisions();
GameInstance.Scene.PostReleaseEvents();

if(TimeProbe) {
	Utilities.TimeProbe.end("LR_PreAnimate", ProbeCount);
}

if(TimeProbe) {
	Utilities.TimeProbe.start("LR_PhysAnimate");
}

GameInstance.PhysicsWorld.Animate(SecondsElapsed);

if(TimeProbe) {
	Utilities.TimeProbe.end("LR_PhysAnimate", ProbeCount);
}

if(TimeProbe) {
	Utilities.TimeProbe.start("LR_Animate");
}

GameInstance.Scene.Animate(SecondsElapsed);
AvatarLoopMachine.Instance.Animate(SecondsElapsed);

for(int f=0; f<MiniMenuActive.Length; f++) {
	if(MiniMenuActive[f]==true) {
		MiniMenus[f].Animate(SecondsElapsed);
	}	
	
	if(SignInMenuActive[f]==true) {
		SignInMenus[f].Animate(SecondsElapsed);
	}
}


GameInstance.Scene.PreReleaseEvents();

if(TimeProbe) {
	Utilities.TimeProbe.end("LR_Animate", ProbeCount);
}
}

/// <summary>
/// Each BeginRender_N call on the render controller comes before the matching Scene Draw_N call,
/// running from shadow map to post rendering.
/// </summary>
public override void Render(float SecondsElapsed)
{
GameInstance.RenderController.BeginRender_0_ShadowMap(CurrentShadowCenter);
GameInstance.Scene.Draw_0_Shadows();

GameInstance.RenderController.BeginRender_0b_Reflections();
GameInstance.Scene.Draw_0b_Reflections();

GameInstance.RenderController.BeginRender_1_Scene(BlackColor);
GameInstance.Scene.Draw_1_Initial(SecondsElapsed);

GameInstance.RenderController.BeginRender_2_SceneRedraw();
GameInstance.Scene.Draw_2_RedrawInitial(SecondsElapsed);

GameInstance.RenderController.BeginRender_3_Lighting();
GameInstance.Scene.Draw_3_Lighting();

GameInstance.RenderController.BeginRender_4_Splatter();
GameInstance.Scene.Draw_4_Splatter();

GameInstance.RenderController.BeginRender_5_AlphaBlendedScene();
GameInstance.Scene.Draw_5_AlphaBlended();

GameInstance.RenderController.BeginRender_6_FinalImageWarping();
GameInstance.Scene.Draw_6_Warp();

GameInstance.RenderController.BeginRender_7_PostRendering();
GameInstance.Scene.Draw_7_Post();

// The controls overlay is drawn at most once per frame, even when several mini menus are open,
// which is why the loop breaks at the first active menu.
for(int f=0; f<MiniMenuActive.Length; f++) {
	if(MiniMenuActive[f]==true) {
		ControlsHelpWorld.SetAs_Scaling(2f, 2f, 1f);
		GameInstance.RenderController.Render(ControlsHelpShader, ControlsHelpWorld);
		break;
	}
}

// Menus render after the overlay, so they appear on top of it.
for(int f=0; f<MiniMenuActive.Length; f++) {
	if(MiniMenuActive[f]==true) {
		MiniMenus[f].Render(SecondsElapsed);
	}
	
	if(SignInMenuActive[f]==true) {
		SignInMenus[f].Render(SecondsElapsed);
	}
}

if(DemoVersion) {
	TrialTimer.Render(SecondsElapsed);
}
}

/// <summary>
/// Each figure is 1 divided by the average probe time, capped at 999. For example, an average of
/// 0.004 s shows as 250. The format string is built once into the static format_str, and its {0}
/// slot gets an empty string.
/// </summary>
static public string GenerateTimeProbeString {
get {
	var PreA=Math.Min(999f, 1f/Utilities.TimeProbe.AverageTime("LR_PreAnimate"));
	var PhysA=Math.Min(999f, 1f/Utilities.TimeProbe.AverageTime("LR_PhysAnimate"));
	var A=Math.Min(999f, 1f/Utilities.TimeProbe.AverageTime("LR_Animate"));

	var R1a=Math.Min(999f, 1f/Utilities.TimeProbe.AverageTime("LR_R1a"));
	var R1b=Math.Min(999f, 1f/Utilities.TimeProbe.AverageTime("LR_R1b"));
	var R2a=Math.Min(999f, 1f/Utilities.TimeProbe.AverageTime("LR_R2a"));
	var R2b=Math.Min(999f, 1f/Utilities.TimeProbe.AverageTime("LR_R2b"));
	var R3a=Math.Min(999f, 1f/Utilities.TimeProbe.AverageTime("LR_R3a"));
	var R3b=Math.Min(999f, 1f/Utilities.TimeProbe.AverageTime("LR_R3b"));
	var R4a=Math.Min(999f, 1f/Utilities.TimeProbe.AverageTime("LR_R4a"));
	var R4b=Math.Min(999f, 1f/Utilities.TimeProbe.AverageTime("LR_R4b"));
	var R5a=Math.Min(999f, 1f/Utilities.TimeProbe.AverageTime("LR_R5a"));
	var R5b=Math.Min(999f, 1f/Utilities.TimeProbe.AverageTime("LR_R5b"));
	var R6a=Math.Min(999f, 1f/Utilities.TimeProbe.AverageTime("LR_R6a"));
	var R6b=Math.Min(999f, 1f/Utilities.TimeProbe.AverageTime("LR_R6b"));

	var RB0=Math.Min(999f, 1f/Utilities.TimeProbe.AverageTime("LR_RBig0"));
	var RB1=Math.Min(999f, 1f/Utilities.TimeProbe.AverageTime("LR_RBig1"));
	
	if(format_str==null) {
		format_str="{0}(A0){1:0.0}, (A1){2:0.0}, (A2){3:0.0}\n(R1a){4:0.0}, (R1b){5:0.0}\n(R2a){6:0.0}, (R2b){7:0.0}\n(R3a){8:0.0}, (R3b){9:0.0}\n(R4a){10:0.0}, (R4b){11:0.0}\n(R5a){12:0.0}, (R5b){13:0.0}\n(R6a){14:0.0}, (R6b){15:0.0}\n(RB0){16:0.0}, (RB1){17:0.0}\n";
	}
	
	return string.Format(format_str, "", PreA, PhysA, A, R1a, R1b, R2a, R2b, R3a, R3b, R4a, R4b, R5a, R5b, R6a, R6b, RB0, RB1);
}
}

static string format_str=null;


/// <summary>
/// Stick input goes to an active sign-in menu first, then to an active mini menu, and only then to
/// the player mapped to this controller.
/// </summary>
public override void AnimateController(int ControllerIndex, float SecondsElapsed, Vector2Class AnalogueStick_L, Vector2Class AnalogueStick_R, float LTrigger, float RTrigger)
{
int PlayerIndex=ControllerPlayerMap[ControllerIndex];

if(SignInMenuActive[ControllerIndex]==true) {
	SignInMenus[ControllerIndex].AnimateController(ControllerIndex, SecondsElapsed, AnalogueStick_L, AnalogueStick_R, LTrigger, RTrigger);
	
	if(SignInMenus[ControllerIndex].Finished==true) {
		SignInMenus[ControllerIndex].End();
		SignInMenuActive[ControllerIndex]=false;
		
		// Yes tries the signed-in profile path. No joins the first open slot with a null
		// description, which SubActivateCharacter replaces with a random avatar.
		switch(SignInMenus[ControllerIndex].Result) {
		case SignInCheck_Component.Results.Yes: {
			ActivateCharacter_PostMenu(ControllerIndex);
		} break;

		case SignInCheck_Component.Results.No: {
			int NewIndex=FindOpenCharacter(-1);
			
			// With no open character slot, the controller stays unmapped.
			if(NewIndex<0) {
				return;
			}
			
			SubActivateCharacter(GameInstance, ControllerIndex, null, NewIndex);
		} break;

		default: throw new Exception("Logic error kuhsd98");
		}		
	}
} else if(MiniMenuActive[ControllerIndex]==true) {
	MiniMenus[ControllerIndex].AnimateController(ControllerIndex, SecondsElapsed, AnalogueStick_L, AnalogueStick_R, LTrigger, RTrigger);
	
	if(MiniMenus[ControllerIndex].Finished==true) {
		
		MiniMenus[ControllerIndex].End();
		MiniMenuActive[ControllerIndex]=false;
		
		// Done just closes the menu. MenuRequest pauses the level, SwitchRequest moves to the next
		// open character, and LogoffRequest frees the character.
		switch(MiniMenus[ControllerIndex].Result) {
		case MiniMenu.Results.Done: break;
		case MiniMenu.Results.MenuRequest: {
			Result=Results.Paused;
		} break;
		
		case MiniMenu.Results.SwitchRequest: {
			SwitchCharacter(ControllerIndex, PlayerIndex, 1);
		} break;
		
		case MiniMenu.Results.LogoffRequest: {
			DeactivateCharacter(ControllerIndex, PlayerIndex);
		} break;
		
		default: throw new Exception("Logic error kuhaewsd98");
		}
	}
} else {

// A controller with no character ignores its sticks.
if(PlayerIndex<0) {
	return;
}

// For a drum kit the right stick is zeroed, so it never triggers tilt or whammy.
if(Initialization.GetGamePadType(ControllerIndex)==GamePadType.DrumKit) {
	AnalogueStick_R.SetValue(0f, 0f);
}

// The state starts at the last latched value and changes only when a threshold is crossed.
bool ChangedTilt=LastTilt[ControllerIndex];

if(AnalogueStick_R.Y<TiltOff) {
	ChangedTilt=false;
}
if(AnalogueStick_R.Y>TiltOn) {
	ChangedTilt=true;
}

bool ChangedWhammy=LastWhammy[ControllerIndex];

if(AnalogueStick_R.X>WhammyOff) {
	ChangedWhammy=false;
}
if(AnalogueStick_R.X<WhammyOn) {
	ChangedWhammy=true;
}

Running_Players[PlayerIndex].AnalogueStick(AnalogueStick_L, AnalogueStick_R, LTrigger, RTrigger);

// Only the rising edge fires, so holding the stick tilted triggers pyro once.
if(ChangedTilt==true && LastTilt[ControllerIndex]==false) {
	ActivatePyro();
}

if(ChangedWhammy==true && LastWhammy[ControllerIndex]==false) {
	ActivateLighting();
}

LastTilt[ControllerIndex]=ChangedTilt;
LastWhammy[ControllerIndex]=ChangedWhammy;
}
}

/// <summary>
/// Buttons go to an active menu first. A mapped player's Start opens the mini menu and Back
/// switches character, and the button is then also passed to the player. An unmapped controller
/// joins only on Start.
/// </summary>
public override void ButtonDown(int ControllerIndex, UserInputButtons Button)
{
int PlayerIndex=ControllerPlayerMap[ControllerIndex];

if(SignInMenuActive[ControllerIndex]==true) {
	SignInMenus[ControllerIndex].ButtonDown(ControllerIndex, Button);
	return;
}

if(MiniMenuActive[ControllerIndex]==true) {
	MiniMenus[ControllerIndex].ButtonDown(ControllerIndex, Button);
	return;
}

if(PlayerIndex>=0) {
	switch(Button) {
	case UserInputButtons.Start: {
		MiniMenus[ControllerIndex].Begin(ControllerIndex);
		MiniMenuActive[ControllerIndex]=true;
	} break;
	
	case UserInputButtons.Back: {
		SwitchCharacter(ControllerIndex, PlayerIndex, 1);
	} break;
	}
	
	Running_Players[PlayerIndex].ButtonDown(Button);
	return;
}

if(Button==UserInputButtons.Start) {
	ActivateCharacter_Initial(ControllerIndex);
}
}

private void DeactivateLighting()
{
GCUtilities.SetLightGrouping(GameInstance, LightGroupings, "Default");
}

/// <summary>
/// Lighting changes are ignored while the pyro light is showing. Otherwise the preset advances
/// cyclically, so index 12 wraps to 0 with the 13 keys.
/// </summary>
private void ActivateLighting()
{
if(PyroActive==true && PyroLight.Enabled==true) {
	return;
}

LightKeyIndex=(LightKeyIndex+1)%LightKeys.Length;
GCUtilities.SetLightGrouping(GameInstance, LightGroupings, LightKeys[LightKeyIndex]);
}

/// <summary>
/// A tilt during an active pyro is ignored, so the timer is not extended. Otherwise this restarts
/// the pyro particle machines, the light, the sound and a short camera shake.
/// </summary>
private void ActivatePyro()
{
if(PyroActive==true) {
	return;
}

PyroActive=true;

for(int f=0; f<PyroPMs.Count; f++) {
	PyroPMs[f].Reset();
	PyroPMs[f].Enabled=true;
}

PyroLight.AsLight.ResetLight();
PyroLight.Enabled=true;
PyroTimer=PyroTime;

PyroSound.Reset();
PyroSound.Play(false);

PyroCameraShake.Amplitude_Horizantal=.01f;
PyroCameraShake.Amplitude_Vertical=.01f;
PyroCameraShake.Cycle_Horizantal=30f;
PyroCameraShake.Cycle_Vertical=50f;
PyroCameraShake.Duration=.5f;
PyroCameraShake.Priority=CameraShakePriority.Two;

GameInstance.Scene.CameraShake(PyroCameraShake);
}

protected void EndPyro()
{
PyroLight.Enabled=false;
}

/// <summary>
/// The basket always holds the crane, ground and wide camera types. An instrument camera is added
/// only when its player slot plays more often than 0.2: slot 0 adds Guitar1, 3 adds Guitar2, 2 adds
/// Bass and 1 adds Drums.
/// </summary>
protected void SwitchCamera(bool NoInstant)
{
RandomCameraBasket.Clear();
RandomCameraBasket.Add(CameraSpotTypes.CraneCam);
RandomCameraBasket.Add(CameraSpotTypes.GroundCam);
RandomCameraBasket.Add(CameraSpotTypes.WideCam);

float T=.2f;

if(Running_Players[0].PlayFrequency>T) {
	RandomCameraBasket.Add(CameraSpotTypes.Guitar1);
}

if(Running_Players[3].PlayFrequency>T) {
	RandomCameraBasket.Add(CameraSpotTypes.Guitar2);
}

if(Running_Players[2].PlayFrequency>T) {
	RandomCameraBasket.Add(CameraSpotTypes.Bass);
}

if(Running_Players[1].PlayFrequency>T) {
	RandomCameraBasket.Add(CameraSpotTypes.Drums);
}

int NewCamSpotIndex=CurrentCameraSpot_Index;
CameraSpotTypes NewCamSpotType=CurrentCameraSpot_Type;

// The loop runs at least once and repeats until it draws a type and index pair that differs from
// the current spot.
while(NewCamSpotIndex==CurrentCameraSpot_Index && NewCamSpotType==CurrentCameraSpot_Type)
{
	NewCamSpotType=RandomCameraBasket[Random.Next(RandomCameraBasket.Count)];
	NewCamSpotIndex=Random.Next(CameraSpots[NewCamSpotType].Count);
}
// Instant is passed as true only when the type changes and NoInstant is false; a spot of the same
// type gets false.
SwitchCamera(NewCamSpotType, NewCamSpotIndex, !NoInstant && !(NewCamSpotType==CurrentCameraSpot_Type));
}

List<CameraSpot> AllSpots=null;

/// <summary>
/// Steps through every spot of all eight types in a fixed order. The combined list is built on the
/// first call and reused.
/// </summary>
private void SwitchCamera_All()
{
if(AllSpots==null) {
	RandomCameraBasket.Clear();
	RandomCameraBasket.Add(CameraSpotTypes.StageCenter);
	RandomCameraBasket.Add(CameraSpotTypes.CraneCam);
	RandomCameraBasket.Add(CameraSpotTypes.GroundCam);
	RandomCameraBasket.Add(CameraSpotTypes.WideCam);
	RandomCameraBasket.Add(CameraSpotTypes.Guitar1);
	RandomCameraBasket.Add(CameraSpotTypes.Guitar2);
	RandomCameraBasket.Add(CameraSpotTypes.Bass);
	RandomCameraBasket.Add(CameraSpotTypes.Drums);
	
	AllSpots=new List<CameraSpot>();
	
	foreach(CameraSpotTypes Type in RandomCameraBasket) {
		AllSpots.AddRange(CameraSpots[Type]);
	}
}

SwitchCamera_All_Index++;
// The index starts at -1, so the first call uses spot 0, and it wraps back to 0 after the last
// spot.
SwitchCamera_All_Index=SwitchCamera_All_Index%AllSpots.Count;

CameraContainer.MaxSpeed=5f;
CameraContainer.RotationStep_Horizantal=3f;
CameraContainer.RotationStep_Vertical=3f;

AllSpots[SwitchCamera_All_Index].Activate(GameInstance, false);
CurrentShadowCenter.SetValue(AllSpots[SwitchCamera_All_Index].ShadowCenter);
}

protected void SwitchCamera(CameraSpotTypes NewType, int NewIndex, bool Instant)
{
// The 5-second blend time is set even when the spot is unchanged and the method returns early.
GameInstance.Scene.CameraContainer.Timed_TotalTime=5f;

if(NewType==CurrentCameraSpot_Type && NewIndex==CurrentCameraSpot_Index) {
	return;
}

// The current type and index are recorded before activation, so SwitchCamera(bool) compares
// against the new spot from then on.
CurrentCameraSpot_Type=NewType;
CurrentCameraSpot_Index=NewIndex;

CameraSpots[CurrentCameraSpot_Type][CurrentCameraSpot_Index].Activate(GameInstance, Instant);
CurrentShadowCenter.SetValue(CameraSpots[CurrentCameraSpot_Type][CurrentCameraSpot_Index].ShadowCenter);
}

/// <summary>
/// Releases follow the same routing as presses: sign-in menu, then mini menu, then the mapped
/// player.
/// </summary>
public override void ButtonUp(int ControllerIndex, UserInputButtons Button)
{
int PlayerIndex=ControllerPlayerMap[ControllerIndex];

if(SignInMenuActive[ControllerIndex]==true) {
	SignInMenus[ControllerIndex].ButtonUp(ControllerIndex, Button);
	return;
}

if(MiniMenuActive[ControllerIndex]==true) {
	MiniMenus[ControllerIndex].ButtonUp(PlayerIndex, Button);
	return;
}

if(PlayerIndex>=0) {
	Running_Players[PlayerIndex].ButtonUp(Button);
}
}

public override void OnCollisionBegin(Body Body1, Body Body2, ExtendableArray<ContactInfo> Info)
{

}

protected virtual void CharacterCollision(GameObject GameObject)
{

}

public override bool Finished {
get {
	return !(Result==Results.None);
}
}

public override MainLoopStates MainLoopState {
get {
	return MainLoopStates.RunningGame;
}
}

public override float MaxTimeStep {
get {
	return MainLoopComponent.LevelRunningMaxTimeStep;
}
}

/// <summary>
/// Joins the first open slot. A controller with no avatar description first gets the sign-in menu,
/// whose result AnimateController handles later.
/// </summary>
private void ActivateCharacter_Initial(int ControllerIndex)
{
int NewIndex=FindOpenCharacter(-1);

if(NewIndex<0) {
	return;
}

AvatarDescription avd=Initialization.GetAvatar(ControllerIndex);

if(avd==null) {
	SignInMenus[ControllerIndex].Begin(ControllerIndex);
	SignInMenuActive[ControllerIndex]=true;
	
	return;
}

SubActivateCharacter(GameInstance, ControllerIndex, avd, NewIndex);
}

/// <summary>
/// After a Yes, a controller with no avatar description is recorded in SigningInController and
/// asked to sign in; OnControllerSignedIn completes the join.
/// </summary>
private void ActivateCharacter_PostMenu(int ControllerIndex)
{
int NewIndex=FindOpenCharacter(-1);

if(NewIndex<0) {
	return;
}

AvatarDescription avd=Initialization.GetAvatar(ControllerIndex);

if(avd==null) {
	SigningInController=ControllerIndex;
	Initialization.SignInGamerCheck(ControllerIndex);
	
	return;
}

SubActivateCharacter(GameInstance, ControllerIndex, avd, NewIndex);
}

static protected int SigningInController=-1;

/// <summary>
/// Reacts only for the controller that was sent to sign in. It clears the marker before joining, so
/// a repeated sign-in event does nothing.
/// </summary>
public override void OnControllerSignedIn(int ControllerIndex)
{
if(SigningInController!=ControllerIndex) {
	return;
}
SigningInController=-1;

int NewIndex=FindOpenCharacter(-1);

if(NewIndex<0) {
	return;
}

AvatarDescription avd=Initialization.GetAvatar(ControllerIndex);

SubActivateCharacter(GameInstance, ControllerIndex, avd, NewIndex);
}

/// <summary>
/// A null description is replaced by a random avatar that is also registered. The controller is
/// then mapped to the slot, the slot is marked active, the new avatar replaces the old one (which
/// is disposed), and the switch effect plays. The method returns true.
/// </summary>
static public bool SubActivateCharacter(GameInstance GameInstance, int ControllerIndex, AvatarDescription avd, int CharacterIndex)
{
if(avd==null) {
	avd=AvatarDescription.CreateRandom();
	AddRandomAvatar(avd);
}
Avatar NewAvatar=new Avatar(GameInstance, avd);

ControllerPlayerMap[ControllerIndex]=CharacterIndex;
Running_Players[CharacterIndex].HasActivePlayer=true;
DisposeAvatar(Running_Players[CharacterIndex].AvatarOverride(NewAvatar));
RunSwitchPM(-1, CharacterIndex);

return true;
}

public override void DeactivateCharacter(int ControllerIndex, int CharacterIndex)
{
base.DeactivateCharacter(ControllerIndex, CharacterIndex);
RunSwitchPM(CharacterIndex, -1);
}

/// <summary>
/// Moves the same avatar object from the current slot to the next open slot in Direction and remaps
/// the controller. It returns false when no slot is open and throws when the current slot has no
/// avatar.
/// </summary>
static public bool SwitchCharacter(int ControllerIndex, int CurrentCharacterIndex, int Direction)
{
int NewCharacterIndex=FindOpenCharacter(CurrentCharacterIndex, Direction);

if(NewCharacterIndex<0) {
	return false;
}

AvatarInterface Avatar=((GameCharacter)Running_Players[CurrentCharacterIndex]).CharacterNode.AvatarOverride;
if(Avatar==null) {
	throw new Exception("Switch logic error iouhsd98");
}

Running_Players[CurrentCharacterIndex].HasActivePlayer=false;
Running_Players[CurrentCharacterIndex].AvatarOverride(null);

ControllerPlayerMap[ControllerIndex]=NewCharacterIndex;
Running_Players[NewCharacterIndex].HasActivePlayer=true;
// Any avatar that the new slot held before is disposed, and the moved avatar is then reset.
DisposeAvatar(Running_Players[NewCharacterIndex].AvatarOverride(Avatar));
Avatar.Reset();
RunSwitchPM(CurrentCharacterIndex, NewCharacterIndex);

return true;
}


}
}
