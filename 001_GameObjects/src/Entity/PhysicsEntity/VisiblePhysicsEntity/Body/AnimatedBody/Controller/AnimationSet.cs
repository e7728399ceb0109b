/*
 * Tracks the playback of one animation: a clock inside a start-to-end window that loops or stops
 * at the end, read forwards or backwards, plus a blend weight that ramps in. SetInfo loads an
 * animation and resets state, then TimeStep is called each frame and drives a state machine from
 * MergeIn to Run to Done. It can also reach Done through TimeOut, which waits merge_out_time
 * first, or at once through MergeOut. ani_time and last_ani_time give the current and previous
 * positions in the animation. Two parallel lists pair callbacks with times, and SortEvents orders
 * them.
 */
using System;
using MadMan3D.Definitions.MadMesh;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Structure;
using Utilities;


namespace GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Controller {
internal class AnimationSet {
	private const int InitialEventCount = 3;
	
	
	/// <summary>
	/// MergeIn ramps merge_value up, Run advances the clock, TimeOut waits out merge_out_time, and
	/// Done does nothing further.
	/// </summary>
	private enum RunModes {
		Run,
		MergeIn,
		TimeOut,
		Done,
	}
	
	
	public bool looping;
	/// <summary>
	/// Only forward and backward are handled by ani_time; any other value throws.
	/// </summary>
	public AnimationDirections direction;
	public NeoAnimation animation;
	
	/// <summary>
	/// New sets start in MergeIn, so each one ramps in before it runs.
	/// </summary>
	private RunModes RunMode = RunModes.MergeIn;
	
	/// <summary>
	/// Seconds played since the window start, kept in 0..(EndTime - StartTime) by SubTimeStep; the
	/// direction is applied only when ani_time reads it.
	/// </summary>
	private float elapsed_time;
	private float last_elapsed_time;
	
	public float StartTime;
	public float EndTime;
	
	/// <summary>
	/// Paired by index with event_time; a negative time counts back from EndTime once SortEvents
	/// has run.
	/// </summary>
	public ExtendableArray<AnimationTimeDelegateF> time_event = new ExtendableArray<AnimationTimeDelegateF> (InitialEventCount);
	public ExtendableArray<float> event_time = new ExtendableArray<float> (InitialEventCount);
	
	
	/// <summary>
	/// Multiplies every step that advances the clock: 2 plays twice as fast. Merge timers are not
	/// scaled by it.
	/// </summary>
	public float SpeedTweak = 1;
	
	
	/// <summary>
	/// Resets playback, direction, events, speed and merge times, but leaves looping and
	/// RunDuringMerge as they are.
	/// </summary>
	private void Init() {
		this.RunMode = RunModes.MergeIn;
		this.direction = AnimationDirections.forward;
		
		this.elapsed_time = 0;
		this.last_elapsed_time = 0;
		time_event.Clear();
		event_time.Clear();
		SpeedTweak = 1;
		
		merge_timer = 0;
		
		merge_in_time = 0;
		merge_out_time = 0;
		merge_value = 0;
	}
	
	/// <summary>
	/// Rewinds to the start of the ramp-in but keeps events and merge times. The TimeStep(0) call
	/// recomputes merge_value at once, so a merge_in_time of 0 gives a weight of 1 straight away.
	/// </summary>
	public void Reset() {
		this.RunMode = RunModes.MergeIn;
		this.elapsed_time = 0;
		this.last_elapsed_time = 0;
		
		merge_timer = 0;
		merge_value = 0;
		
		TimeStep(0);
	}
	
	public EntityNameStruct Name = new EntityNameStruct();
	
	public void SetInfo(NeoAnimation animation, bool looping) {
		Init();
		this.animation = animation;
		
		this.StartTime = 0;
		this.EndTime = animation.Duration;
		this.elapsed_time = 0;
		this.last_elapsed_time = 0;
		this.looping = looping;
		
		Name = new EntityNameStruct("default", null);
	}
	
	public void SetInfo(AnimationCollection collection, EntityNameStruct aniname, bool looping) {
		Init();
		animation = collection.GetAnimation(aniname);
		
		this.StartTime = 0;
		this.EndTime = animation.Duration;
		this.elapsed_time = 0;
		this.last_elapsed_time = 0;
		this.looping = looping;
		
		Name = aniname;
	}
	
	
	public bool Done { get { return this.RunMode == RunModes.Done; } }
	public bool Merging { get { return this.RunMode == RunModes.MergeIn; } }
	
	public void MergeOut() {
		this.RunMode = RunModes.Done;
	}
	
	
	public void TimeOut() {
		this.RunMode = RunModes.TimeOut;
		merge_timer = 0;
	}
	
	/// <summary>
	/// Maps the clock onto animation time. With StartTime 1, EndTime 3 and 0.5 elapsed, forward
	/// gives 1.5 and backward gives 2.5.
	/// </summary>
	public float ani_time {
		get {
			switch (direction) {
				case AnimationDirections.forward: {
					return elapsed_time + StartTime;
				}
				case AnimationDirections.backward: {
					return EndTime - elapsed_time;
				}
				default: {
					throw new Exception("Logic Error");
				}
			}
		}
	}
	
	
	public float last_ani_time {
		get {
			switch (direction) {
				case AnimationDirections.forward: {
					return last_elapsed_time + StartTime;
				}
				case AnimationDirections.backward: {
					return EndTime - last_elapsed_time;
				}
				default: {
					throw new Exception("Logic Error");
				}
			}
		}
	}
	
	
	
	/// <summary>
	/// Returns true only when a non-looping animation reaches its end. Example: window 0..2,
	/// elapsed 1.5, step 1 → 2.5; looping wraps it to 0.5, non-looping clamps it to 2 and returns
	/// true.
	/// </summary>
	private bool SubTimeStep(float SecondsElapsed) {
		// A zero-length window would make the wrap loop never end, so it is handled apart: it
		// counts as finished at once unless looping.
		if (EndTime != StartTime) {
			this.last_elapsed_time = this.elapsed_time;
			this.elapsed_time += SpeedTweak * SecondsElapsed;
			
			float MaximumTime = EndTime - StartTime;
			
			
			if (elapsed_time > MaximumTime) {
				if (this.looping) {
					while (elapsed_time > MaximumTime) {
						elapsed_time -= MaximumTime;
					}
				} else {
					elapsed_time = MaximumTime;
					return true;
				}
			}
			
			return false;
			
		} else {
			return !this.looping;
		}
	}
	
	
	
	public float merge_in_time;
	public float merge_out_time;
	
	public bool RunDuringMerge;
	private float merge_timer;
	public float merge_value;
	
	public void TimeStep(float SecondsElapsed) {
		switch (this.RunMode) {
			case RunModes.Run : {
				if (SubTimeStep(SecondsElapsed)) {
					MergeOut();
				}
				break;
			}
			// Example: merge_in_time 0.5 and steps of 0.1 give weights 0.2, 0.4 and so on. Run
			// starts only once the timer passes merge_in_time, and the weight is then pinned at 1.
			case RunModes.MergeIn: {
				if (RunDuringMerge) {
					SubTimeStep(SecondsElapsed);
				}
				
				merge_timer += SecondsElapsed;
				
				if (merge_in_time < 0.000001f) {
					merge_value = 1.0f;
				} else {
					merge_value = merge_timer / merge_in_time;
				}
				
				if (merge_timer > merge_in_time) {
					this.RunMode = RunModes.Run;
					merge_value = 1.0f;
				}
				break;
			}
			// merge_value is not changed while timing out. It drops to 0 only when Done is
			// reached.
			case RunModes.TimeOut: {
				merge_timer += SecondsElapsed;
				if (merge_timer > merge_out_time) {
					RunMode = RunModes.Done;
					merge_value = 0.0f;
				}
				break;
			}
			case RunModes.Done : {
				break;
			}
		}
	}
	
	
	/// <summary>
	/// Insertion sort into the spare buffers, then the buffers are swapped so no new arrays are
	/// allocated. Example: EndTime 5 with times [2, -1] gives -1 → 4, so the order is [2, 4]. A
	/// time equal to one already placed goes in front of it.
	/// </summary>
	public void SortEvents() {
		if (time_event.Count <= 1) {
			return;
		}
		

		new_event_time.Clear();
		new_time_event.Clear();
		
		int i;
		for (i=0; i<time_event.Count; i++) {
			var Event = time_event[i];
			
			// Negative times are rewritten in place, so sorting twice does not shift them again.
			if (event_time[i] < 0) {
				event_time[i] = EndTime + event_time[i];
			}
			
			var EventTime = event_time[i];
			
			int j=0;
			for (; j < new_time_event.Count && EventTime > new_event_time[j]; ++j)
			{}
			new_event_time.Insert(j, EventTime);
			new_time_event.Insert(j, Event);
		}
		
		var tmp0 = time_event;
		var tmp1 = event_time;
		
		this.time_event = new_time_event;
		this.event_time = new_event_time;
		
		this.new_time_event = tmp0;
		this.new_event_time = tmp1;
	}
	
	private ExtendableArray<AnimationTimeDelegateF> new_time_event = new ExtendableArray<AnimationTimeDelegateF> (InitialEventCount);
	private ExtendableArray<float> new_event_time = new ExtendableArray<float> (InitialEventCount);
	
	/// <summary>
	/// The two spare sort buffers are cleared and stay owned by this set alone. The
	/// event lists are copied element by element.
	/// </summary>
	public void Clone(AnimationSet CloneSet) {
		animation = CloneSet.animation;
		direction = CloneSet.direction;
		elapsed_time = CloneSet.elapsed_time;
		last_elapsed_time = CloneSet.last_elapsed_time;
		EndTime = CloneSet.EndTime;
		looping = CloneSet.looping;
		merge_in_time = CloneSet.merge_in_time;
		merge_out_time = CloneSet.merge_out_time;
		merge_timer = CloneSet.merge_timer;
		merge_value = CloneSet.merge_value;
		new_event_time.Clear();
		new_time_event.Clear();
		RunMode = CloneSet.RunMode;
		StartTime = CloneSet.StartTime;
		SpeedTweak = CloneSet.SpeedTweak;
		
		time_event.Clear();
		time_event.AddRange(CloneSet.time_event);
		event_time.Clear();
		event_time.AddRange(CloneSet.event_time);
	}
}}
