/*
 * Holds one controller vibration setting, made of high and low strength, duration and priority. It
 * writes and reads three floats and a priority byte in the same order, so each file record is 13
 * bytes. ControllerIndex is not written, read or copied.
 */
using System.IO;

namespace GameObjects {
public class VibroClass {
	public VibroPriority Priority;
	public float High = 1.0f;
	public float Low = 1.0f;
	public float Duration = 1.0f;
	public int ControllerIndex = -1;
	
	public VibroClass() {
		
	}
	
	public void Write(BinaryWriter bwriter) {
		bwriter.Write(this.High);
		bwriter.Write(this.Low);
		bwriter.Write(this.Duration);
		bwriter.Write((byte)this.Priority);
	}
	
	public VibroClass(BinaryReader breader) {
		this.High = breader.ReadSingle();
		this.Low = breader.ReadSingle();
		this.Duration = breader.ReadSingle();
		this.Priority = (VibroPriority)breader.ReadByte();
	}
	
	public void CopyFrom(VibroClass Vibro) {
		this.High = Vibro.High;
		this.Low = Vibro.Low;
		this.Duration = Vibro.Duration;
		this.Priority = Vibro.Priority;
	}
	
}}
