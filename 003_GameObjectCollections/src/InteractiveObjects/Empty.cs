/*
 * A complex item with no behaviour of its own that reports type None; its two constructors pass
 * straight to ComplexItem, one for a new item and one reading from a binary stream.
 */
using System;
using System.IO;
using Base3DWrappers;
using GameObjects;

namespace GameObjectCollections.InteractiveObjects
{
	public class Empty:ComplexItem
	{
		public override ComplexItem.ComplexTypes ComplexType { get { return ComplexItem.ComplexTypes.None; } }
		public Empty(GameInstance GameInstance, ComplexCollection ComplexCollection, int Index)
			: base(GameInstance, ComplexCollection, Index)
		{
		}
		public Empty(GameInstance GameInstance, ComplexCollection ComplexCollection, int Index, BinaryReader breader)
			: base(GameInstance, ComplexCollection, Index, breader)
		{
		}
	}
}
