/*
 * Keeps a fixed-size native array of 11-byte animation frame records, allocated with
 * CRuntime.malloc, and edits fields of one record or a range of records in place. SetMemory
 * decodes a compact byte stream into consecutive records. In that stream a leading type byte from
 * 0 to 8 decides which short fields follow. GetFileMemorySize and GetFileMemory run the reverse
 * direction: they size that stream and write it into a new ZendeLorMemory. The instance owns the
 * buffer, and Release, Dispose or the finalizer free it. Each of these clears both the pointer and
 * the frame count, so later calls behave as on an empty object.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace ZendeLor;

// • 动画帧的一条记录，共 11 字节，没有填充
[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct ANIMATEMEMORY
{
	/// <summary>
	/// With Pack = 1 the fields sit at byte offsets 0, 1, 3, 5, 7 and 9 and sizeof is 11. Other
	/// code in this class depends on those offsets: the value constructor reads at them, and
	/// SetItemIndex writes Index at offset 9.
	/// </summary>
	public byte Type;
	public short PosX;
	public short PosY;
	public short Width;
	public short Height;
	public short Index;
}

// • 获取指定位置的值
public struct TDAnimateMemoryValue
{
	public byte Type;
	public short PosX;
	public short PosY;
	public short Width;
	public short Height;
	public short Index;

	/// <summary>
	/// Copies each field by its packed byte offset rather than through the struct. The pointer must
	/// address a full 11-byte record.
	/// </summary>
	unsafe internal TDAnimateMemoryValue(ANIMATEMEMORY* pMem)
	{
		this.Type = *(byte*)pMem;
		this.PosX = *(short*)((IntPtr)pMem + 1);
		this.PosY = *(short*)((IntPtr)pMem + 3);
		this.Width = *(short*)((IntPtr)pMem + 5);
		this.Height = *(short*)((IntPtr)pMem + 7);
		this.Index = *(short*)((IntPtr)pMem + 9);
		return;
	}
}

// • 动画帧的内存数据，这是数组结构。
//   可以修改、读写指定位置的值。
public unsafe class TDAnimateMemory: IDisposable
{
	/// <summary>
	/// Native buffer owned by this instance; null means no memory. MyFrames is the record count and
	/// is kept at 0 whenever pMem is null.
	/// </summary>
	internal ANIMATEMEMORY* pMem = null;
	internal Int32 MyFrames = 0;

	public bool HasMemory { get { return (this.pMem != null); } }
	public System.IntPtr Memory { get { return (IntPtr)this.pMem; } }
	/// <summary>
	/// Record count times 11; for example 4 frames give 44 bytes. The product is computed as Int32
	/// before widening.
	/// </summary>
	public Int64 ByteSize { get { return this.MyFrames * sizeof(ANIMATEMEMORY); } }
	public Int32 Frames { get { return this.MyFrames; } }

	/// <summary>
	/// Leaves the object empty: HasMemory is false, and the editing methods write nothing because
	/// their bounds checks use a frame count of 0.
	/// </summary>
	public TDAnimateMemory()
	{
	}
	// • 分配指定数量的动画帧，所有记录清零
	// 参数：Frames - 动画帧数量
	public TDAnimateMemory(Int32 Frames)
	{
		// A count below 1 or a failed malloc leaves the object empty without throwing, so callers
		// should check HasMemory.
		if (Frames >= 1)
		{
			byte* p = (byte*)CRuntime.malloc((uint)(Frames * sizeof(ANIMATEMEMORY)));
			if (p != null)
			{
				// Zeroes every byte, so each record starts as Type 0 with all shorts 0.
				for (Int32 i = 0; i < Frames * sizeof(ANIMATEMEMORY); i++)
					p[i] = 0;
				// Pointer and count are set together, and only after the allocation succeeded.
				this.pMem = (ANIMATEMEMORY*)p;
				this.MyFrames = Frames;
			}
		}
	}
	/// <summary>
	/// Runs only when Dispose was not called, because Dispose suppresses finalization. It goes
	/// through Dispose(false), which uses ReleaseOnFinalize.
	/// </summary>
	~TDAnimateMemory()
	{
		this.Dispose(false);
	}
	private void ReleaseOnDispose()
	{
		if (this.pMem != null)
		{
			CRuntime.free(this.pMem);
			this.pMem = null;
			this.MyFrames = 0;
		}
	}
	private void ReleaseOnFinalize()
	{
		if (this.pMem != null)
		{
			CRuntime.free(this.pMem);
			this.pMem = null;
			this.MyFrames = 0;
		}
	}

	// • 释放动画帧的内存数据
	public void Release()
	{
		// Can be called repeatedly; after the first call pMem is null and nothing further happens.
		if (this.pMem != null)
		{
			CRuntime.free(this.pMem);
			this.pMem = null;
			this.MyFrames = 0;
		}
	}
	// • 所有元素的坐标增加偏移
	// 参数：PosX - X坐标差异
	// 参数：PosY - Y坐标差异
	public void AddItemRange(Int32 PosX, Int32 PosY)
	{
		// Shifts every record whatever its Type. Each int sum is cast back to short, so in an
		// unchecked context 32767 + 1 becomes -32768.
		if (this.pMem != null)
		{
			ANIMATEMEMORY* p;
			ANIMATEMEMORY* pm = this.pMem;
			ANIMATEMEMORY* pe = (ANIMATEMEMORY*)((byte*)pm + this.MyFrames * sizeof(ANIMATEMEMORY));
			p = pm;
			if (pm < pe)
			{
				// This count equals MyFrames. For example, 3 records of s bytes give (3s - 1) / s
				// + 1 = 3. The earlier pm < pe check keeps the subtraction from underflowing when
				// there are no frames.
				UInt32 c = ((uint)((byte*)pe - (byte*)pm - 1) / (uint)sizeof(ANIMATEMEMORY)) + 1;
				while (c > 0)
				{
					p[0].PosX = (short)(p[0].PosX + PosX);
					p[0].PosY = (short)(p[0].PosY + PosY);
					p += 1;
					c -= 1;
				}
			}
		}
	}
	// • 设置动画帧的用户内存数据
	// 参数：ByteSize - 内存数据大小，即内存地址范围
	public bool SetMemory(System.IntPtr Memory, Int64 ByteSize)
	{
		// Does not allocate or resize: the object must already hold records, otherwise it returns
		// false.
		if (this.pMem == null)
			return false;
		byte* p = (byte*)Memory.ToPointer();
		ANIMATEMEMORY* p1;
		// The stream end is ByteSize bytes past Memory, with ByteSize cast to Int32.
		byte* pe = p + (Int32)ByteSize;
		ANIMATEMEMORY* pRecordEnd;
		pRecordEnd = (ANIMATEMEMORY*)(((byte*)this.pMem + this.MyFrames * sizeof(ANIMATEMEMORY)));
		// A ByteSize of zero or less skips decoding and still returns true.
		if (p < pe)
		{
			p1 = this.pMem;
			while (true)
			{
				// Returns false when the stream holds more entries than there are records. Records
				// already filled stay changed. If the stream ends exactly at the last record, the
				// p >= pe check below breaks first and true is returned.
				if (p1 >= pRecordEnd)
					return false;
				// The type byte sets the entry length: 0 takes 1 byte, 1 takes 5, 2 to 4 take 9, 5
				// takes 7, and 6 to 8 take 11. Fields not carried by an entry keep their old
				// values; for example type 1 leaves Width, Height and Index untouched. A byte
				// above 8 matches no case, so p stays put while p1 moves on.
				switch (*p)
				{
					case 0:
						p1->Type = 0;
						p = p + 1;
						break;
					case 1:
						p1->Type = 1;
						// Shorts follow the type byte unaligned at odd offsets, in machine byte
						// order.
						p1->PosX = *(short*)(p + 1);
						p1->PosY = *(short*)(p + 3);
						p += 5;
						break;
					case 2:
						p1->Type = 2;
						p1->PosX = *(short*)(p + 1);
						p1->PosY = *(short*)(p + 3);
						p1->Width = *(short*)(p + 5);
						p1->Height = *(short*)(p + 7);
						p += 9;
						break;
					case 3:
						p1->Type = 3;
						p1->PosX = *(short*)(p + 1);
						p1->PosY = *(short*)(p + 3);
						p1->Width = *(short*)(p + 5);
						p1->Height = *(short*)(p + 7);
						p += 9;
						break;
					case 4:
						p1->Type = 4;
						p1->PosX = *(short*)(p + 1);
						p1->PosY = *(short*)(p + 3);
						p1->Width = *(short*)(p + 5);
						p1->Height = *(short*)(p + 7);
						p += 9;
						break;
					case 5:
						p1->Type = 5;
						p1->PosX = *(short*)(p + 1);
						p1->PosY = *(short*)(p + 3);
						p1->Index = *(short*)(p + 5);
						p += 7;
						break;
					case 6:
						p1->Type = 6;
						p1->PosX = *(short*)(p + 1);
						p1->PosY = *(short*)(p + 3);
						p1->Width = *(short*)(p + 5);
						p1->Height = *(short*)(p + 7);
						p1->Index = *(short*)(p + 9);
						p += 11;
						break;
					case 7:
						p1->Type = 7;
						p1->PosX = *(short*)(p + 1);
						p1->PosY = *(short*)(p + 3);
						p1->Width = *(short*)(p + 5);
						p1->Height = *(short*)(p + 7);
						p1->Index = *(short*)(p + 9);
						p += 11;
						break;
					case 8:
						p1->Type = 8;
						p1->PosX = *(short*)(p + 1);
						p1->PosY = *(short*)(p + 3);
						p1->Width = *(short*)(p + 5);
						p1->Height = *(short*)(p + 7);
						p1->Index = *(short*)(p + 9);
						p += 11;
						break;
				}
				p1 += 1;
				if (p >= pe)
					break;
			}
		}
		return true;
	}
	// • 用帧索引，替换指定位置的元素
	// 参数：Position - 索引位置
	// 参数：Index - 帧索引，对应动画画面的图片帧时间或者单个动画的索引
	// 反回：使用索引替换指定位置的动画 Index，不改变原始内存的值，只是改变当前对象内存的值
	public void SetItemIndex(Int32 Position, Int32 Index)
	{
		// Byte offset 9 inside the record is the Index field; Type, position and size are left as
		// they are.
		if (Position >= 0 && Position < this.MyFrames)
		{
			*(short*)((byte*)pMem + Position * sizeof(ANIMATEMEMORY) + 9) = (short)Index;
		}
	}
	// • 从指定位置到结尾逐个递增替换帧索引，到达结束索引时回到开始索引
	// 参数：Position - 索引位置
	// 参数：Index - 帧索引，对应动画画面的图片帧时间或者单个动画的索引
	// 参数：BeginIndex - 帧开始索引
	// 参数：EndIndex - 帧结束索引
	// 反回：使用索引替换指定位置的动画 Index，不改变原始内存的值，只是改变当前对象内存的值
	public void SetItemIndexStep(Int32 Position, Int32 Index, Int32 BeginIndex, Int32 EndIndex)
	{
		if (Position >= 0)
		{
			ANIMATEMEMORY* p, pe, pm;
			Int32 Frames = this.MyFrames;
			// Index must already lie in the half-open range from BeginIndex up to EndIndex, or
			// nothing is written. Example with 6 frames, Position 2, Index 3, BeginIndex 1,
			// EndIndex 5: records 2 to 5 get 3, 4, 1, 2.
			if (Position >= Frames || Index < BeginIndex || Index >= EndIndex)
				return;
			pm = this.pMem;
			p = (ANIMATEMEMORY*)((byte*)pm + Position * sizeof(ANIMATEMEMORY));
			pe = (ANIMATEMEMORY*)((byte*)pm + Frames * sizeof(ANIMATEMEMORY));
			while (p < pe)
			{
				p[0].Index = (short)Index;
				Index += 1;
				if (Index >= EndIndex)
					Index = BeginIndex;
				p += 1;
			}
			return;
		}
	}
	// • 用帧索引，替换指定位置个数的元素
	// 参数：Position - 索引位置
	// 参数：Count - 索引个数
	// 参数：Index - 帧索引，对应动画画面的图片帧时间或者单个动画的索引
	// 反回：使用索引替换指定位置的动画 Index，不改变原始内存的值，只是改变当前对象内存的值
	public void SetItemIndexRange(Int32 Position, Int32 Count, Int32 Index)
	{
		// The range must end at or before MyFrames. A Count of zero or less writes nothing,
		// because the end pointer is then not past the start.
		if (Position >= 0 && Position + Count <= this.MyFrames)
		{
			ANIMATEMEMORY* p = (ANIMATEMEMORY*)((byte*)this.pMem + Position * sizeof(ANIMATEMEMORY));
			ANIMATEMEMORY* pb = (ANIMATEMEMORY*)((byte*)p + Count * sizeof(ANIMATEMEMORY));
			if (p < pb)
			{
				short _Index = (short)Index;
				// The loop is entered only after the p < pb check above, so at least one record
				// exists when the first write happens.
				while (true)
				{
					p[0].Index = _Index;
					p += 1;
					if (p >= pb)
						break;
				}
			}
		}
	}
	// • 用 Value，替换指定位置的元素的 Type
	// 参数：Position - 索引位置
	// 参数：Type - 索引 Type
	// 反回：使用 Type 替换指定位置的动画 Type，不改变原始内存的值，只是改变当前对象内存的值
	public void SetItemType(Int32 Position, Byte Type)
	{
		if (Position >= 0 && Position < this.MyFrames)
		{
			*((byte*)pMem + Position * sizeof(ANIMATEMEMORY)) = Type;
		}
	}
	// • 用 value，替换指定位置个数的元素的 Type
	// 参数：Position - 索引位置
	// 参数：Count - 索引个数
	// 参数：Type - 索引 Type
	// 反回：使用 Type 替换指定位置的动画 Type，不改变原始内存的值，只是改变当前对象内存的值
	public void SetItemTypeRange(Byte Type, Int32 Position, Int32 Count)
	{
		// Same bounds rule as the other range setters; only the Type byte of each record changes.
		if (Position >= 0 && Position + Count <= this.MyFrames)
		{
			ANIMATEMEMORY* p = (ANIMATEMEMORY*)((byte*)this.pMem + Position * sizeof(ANIMATEMEMORY));
			ANIMATEMEMORY* pe = (ANIMATEMEMORY*)((byte*)p + Count * sizeof(ANIMATEMEMORY));
			while (p < pe)
			{
				p[0].Type = Type;
				p += 1;
			}
		}
	}
	// • 设置所有元素的 Type
	// 参数：Type - 索引 Type
	// 反回：使用 Type 设置所有动画的 Type，不改变原始内存的值，只是改变当前对象内存的值
	public void SetItemTypeRange(Byte Type)
	{
		// Has no bounds check of its own. On an empty object pMem is null and MyFrames is 0, so p
		// equals pe and nothing is written.
		ANIMATEMEMORY* p = this.pMem;
		ANIMATEMEMORY* pe = (ANIMATEMEMORY*)((byte*)p + this.MyFrames * sizeof(ANIMATEMEMORY));
		while (p < pe)
		{
			p[0].Type = Type;
			p += 1;
		}
	}
	// • 用 value，替换指定位置的元素的属性值
	// 参数：Position - 索引位置
	// 参数：PosX - X 位置
	// 参数：PosY - Y 位置
	// 反回：使用 value 替换指定位置的动画点位置，不改变原始内存的值，只是改变当前对象内存的值
	public void SetItemPoint(Int32 Position, Int32 PosX, Int32 PosY)
	{
		// Sets only PosX and PosY; each value is cast to short.
		if (Position >= 0 && Position < this.MyFrames)
		{
			ANIMATEMEMORY* p = (ANIMATEMEMORY*)((byte*)this.pMem + Position * sizeof(ANIMATEMEMORY));
			p[0].PosX = (short)PosX;
			p[0].PosY = (short)PosY;
		}
	}
	// • 用 value，替换指定位置个数的元素的属性值
	// 参数：Position - 索引位置
	// 参数：Count - 索引个数
	// 参数：PosX - X 位置
	// 参数：PosY - Y 位置
	// 反回：使用 value 替换指定位置的动画点位置，不改变原始内存的值，只是改变当前对象内存的值
	public void SetItemPointRange(Int32 Position, Int32 Count, Int32 PosX, Int32 PosY)
	{
		if (Position >= 0 && Position + Count <= this.MyFrames)
		{
			ANIMATEMEMORY* p = (ANIMATEMEMORY*)((byte*)this.pMem + Position * sizeof(ANIMATEMEMORY));
			ANIMATEMEMORY* pe = (ANIMATEMEMORY*)((byte*)p + Count * sizeof(ANIMATEMEMORY));
			if (p < pe)
			{
				// Both values are cast to short once, before the loop.
				short _PosX = (short)PosX;
				short _PosY = (short)PosY;
				while (true)
				{
					p[0].PosX = _PosX;
					p[0].PosY = _PosY;
					p += 1;
					if (p >= pe)
						break;
				}
			}
		}
	}
	// • 用 value，增加指定位置的元素的坐标
	// 参数：Position - 索引位置
	// 参数：Cx - X 坐标的增量
	// 参数：Cy - Y 坐标的增量
	// 反回：使用 value 修改指定位置的动画点位置，不改变原始内存的值，只是改变当前对象内存的值
	public void SetItemPointAdd(Int32 Position, Int32 Cx, Int32 Cy)
	{
		// Adds the deltas to the stored coordinates; each sum is cast back to short, as in
		// AddItemRange.
		if (Position >= 0 && Position < this.MyFrames)
		{
			ANIMATEMEMORY* p = (ANIMATEMEMORY*)((byte*)this.pMem + Position * sizeof(ANIMATEMEMORY));
			p[0].PosX = (short)(p[0].PosX + Cx);
			p[0].PosY = (short)(p[0].PosY + Cy);
		}
	}
	// • 用 value，增加指定位置个数的元素的坐标
	// 参数：Position - 索引位置
	// 参数：Count - 索引个数
	// 参数：Cx - X 坐标的增量
	// 参数：Cy - Y 坐标的增量
	// 反回：使用 value 修改指定位置的动画点位置，不改变原始内存的值，只是改变当前对象内存的值
	public void SetItemPointAddRange(Int32 Position, Int32 Count, Int32 Cx, Int32 Cy)
	{
		// Same as SetItemPointAdd over Count records starting at Position.
		if (Position >= 0 && Position + Count <= this.MyFrames)
		{
			ANIMATEMEMORY* p = (ANIMATEMEMORY*)((byte*)this.pMem + Position * sizeof(ANIMATEMEMORY));
			ANIMATEMEMORY* pe = (ANIMATEMEMORY*)((byte*)p + Count * sizeof(ANIMATEMEMORY));
			while (p < pe)
			{
				p[0].PosX = (short)(p[0].PosX + Cx);
				p[0].PosY = (short)(p[0].PosY + Cy);
				p += 1;
			}
		}
	}
	// • 用 value，替换指定位置的元素的属性值
	// 参数：Position - 索引位置
	// 参数：Type - 索引 Type
	// 参数：Width - 宽度
	// 参数：Height - 高度
	// 反回：使用 value 替换指定位置的动画 Type 和尺寸，不改变原始内存的值，只是改变当前对象内存的值
	public void SetItemSize(Int32 Position, Byte Type, Int32 Width, Int32 Height)
	{
		// Changes Type, Width and Height, but leaves PosX, PosY and Index untouched.
		if (Position >= 0 && Position < this.MyFrames)
		{
			ANIMATEMEMORY* p = (ANIMATEMEMORY*)((byte*)this.pMem + Position * sizeof(ANIMATEMEMORY));
			p->Type = Type;
			p->Width = (short)Width;
			p->Height = (short)Height;
		}
	}
	// • 用 value，替换指定位置的元素的属性值
	// 参数：Position - 索引位置
	// 参数：Type - 索引 Type
	// 参数：PosX - X
	// 参数：PosY - Y
	// 参数：Width - 宽度
	// 参数：Height - 高度
	// 反回：使用 value 替换指定位置的动画 value，不改变原始内存的值，只是改变当前对象内存的值
	public void SetItemRectangle(Int32 Position, Byte Type, Int32 PosX, Int32 PosY, Int32 Width, Int32 Height)
	{
		if (Position >= 0 && Position < this.MyFrames)
		{
			// Changes Type, PosX, PosY, Width and Height; Index stays as it was.
			ANIMATEMEMORY* p = (ANIMATEMEMORY*)((byte*)this.pMem + Position * sizeof(ANIMATEMEMORY));
			p->Type = Type;
			p->PosX = (short)PosX;
			p->PosY = (short)PosY;
			p->Width = (short)Width;
			p->Height = (short)Height;
		}
	}
	// • 用 value，替换指定位置的元素的属性值
	// 参数：Position - 索引位置
	// 参数：Type - 索引 Type
	// 参数：Index - 帧索引，对应动画画面的图片帧时间或者单个动画的索引
	// 参数：PosX - X
	// 参数：PosY - Y
	// 参数：Width - 宽度
	// 参数：Height - 高度
	// 反回：使用 value 替换指定位置的动画 value，不改变原始内存的值，只是改变当前对象内存的值
	public void SetItemValues(Int32 Position, Byte Type, Int32 Index, Int32 PosX, Int32 PosY, Int32 Width, Int32 Height)
	{
		// The SetItemValues overloads differ only in which fields they overwrite; other fields
		// keep their values. The Type chosen here also decides which fields GetFileMemory writes
		// out, so a field that the type does not encode is not exported.
		if (Position >= 0 && Position < this.MyFrames)
		{
			ANIMATEMEMORY* p = (ANIMATEMEMORY*)((byte*)this.pMem + Position * sizeof(ANIMATEMEMORY));
			p->Type = Type;
			p->Index = (short)Index;
			p->PosX = (short)PosX;
			p->PosY = (short)PosY;
			p->Width = (short)Width;
			p->Height = (short)Height;
		}
	}
	// • 用 value，替换指定位置的元素的属性值
	// 参数：Position - 索引位置
	// 参数：Type - 索引 Type
	// 参数：Index - 帧索引，对应动画画面的图片帧时间或者单个动画的索引
	// 参数：PosX - X
	// 参数：PosY - Y
	// 反回：使用 value 替换指定位置的动画 value，不改变原始内存的值，只是改变当前对象内存的值
	public void SetItemValues(Int32 Position, Byte Type, Int32 Index, Int32 PosX, Int32 PosY)
	{
		if (Position >= 0 && Position < this.MyFrames)
		{
			ANIMATEMEMORY* p = (ANIMATEMEMORY*)((byte*)this.pMem + Position * sizeof(ANIMATEMEMORY));
			p->Type = Type;
			p->Index = (short)Index;
			p->PosX = (short)PosX;
			p->PosY = (short)PosY;
		}
	}
	// • 用 value，替换指定位置的元素的属性值
	// 参数：Position - 索引位置
	// 参数：Type - 索引 Type
	// 参数：PosX - X
	// 参数：PosY - Y
	// 参数：Width - 宽度
	// 参数：Height - 高度
	// 反回：使用 value 替换指定位置的动画 value，不改变原始内存的值，只是改变当前对象内存的值
	public void SetItemValues(Int32 Position, Byte Type, Int32 PosX, Int32 PosY, Int32 Width, Int32 Height)
	{
		if (Position >= 0 && Position < this.MyFrames)
		{
			ANIMATEMEMORY* p = (ANIMATEMEMORY*)((byte*)this.pMem + Position * sizeof(ANIMATEMEMORY));
			p->Type = Type;
			p->PosX = (short)PosX;
			p->PosY = (short)PosY;
			p->Width = (short)Width;
			p->Height = (short)Height;
		}
	}
	// • 用 value，替换指定位置的元素的属性值
	// 参数：Position - 索引位置
	// 参数：Type - 索引 Type
	// 参数：PosX - X
	// 参数：PosY - Y
	// 反回：使用 value 替换指定位置的动画 value，不改变原始内存的值，只是改变当前对象内存的值
	public void SetItemValues(Int32 Position, Byte Type, Int32 PosX, Int32 PosY)
	{
		if (Position >= 0 && Position < this.MyFrames)
		{
			ANIMATEMEMORY* p = (ANIMATEMEMORY*)((byte*)this.pMem + Position * sizeof(ANIMATEMEMORY));
			p->Type = Type;
			p->PosX = (short)PosX;
			p->PosY = (short)PosY;
		}
	}
	// • 获取当前内存数据保存到格式化内存的大小
	// 反回：当前列表数据格式化保存到内存的大小
	public long GetFileMemorySize()
	{
		// Adds up each record's encoded length using the same table that SetMemory reads. For
		// example, records of types 0, 1 and 6 give 1 + 5 + 11 = 17 bytes. A type above 8 adds 0.
		ANIMATEMEMORY* p, pe, pm = this.pMem;
		if (pm != null)
		{
			Int32 Frames = this.MyFrames;
			if (Frames != 0)
			{
				Int64 Value = 0;
				p = pm;
				pe = (ANIMATEMEMORY*)((byte*)pm + Frames * sizeof(ANIMATEMEMORY));
				while (p < pe)
				{
					switch (p[0].Type)
					{
						case (Byte)0:
							Value += 1;
							break;
						case (Byte)1:
							Value += 5;
							break;
						case (Byte)2:
						case (Byte)3:
						case (Byte)4:
							Value += 9;
							break;
						case (Byte)5:
							Value += 7;
							break;
						case (Byte)6:
						case (Byte)7:
						case (Byte)8:
							Value += 11;
							break;
					}
					p += 1;
				}
				return Value;
			}
		}
		return 0;
	}
	// • 获取当前内存数据保存到格式化内存
	// 反回：当前列表数据格式化保存到内存
	public ZendeLorMemory GetFileMemory(ref Int64 ByteSize)
	{
		ANIMATEMEMORY* p, pe, pm;
		Int32 Frames = this.MyFrames;
		if (Frames != 0 && this.pMem != null)
		{
			// If the caller passes ByteSize of zero or less, the buffer is Frames times 11 bytes.
			// That is enough, since no entry is longer than 11 bytes. Otherwise the caller's size
			// is used as given; passing the result of GetFileMemorySize gives an exact fit.
			ZendeLorMemory tm = new ZendeLorMemory(ByteSize <= 0 ? (UInt32)((uint)Frames * sizeof(ANIMATEMEMORY)) : ByteSize, false);
			byte* _pm = tm.pMem;
			byte* pc = _pm;
			// Returns null when the allocation gives no memory; ByteSize is left unchanged.
			if (pc == null)
				return null;
			pm = this.pMem;
			pe = (ANIMATEMEMORY*)((byte*)pm + Frames * sizeof(ANIMATEMEMORY));
			if (pm < pe)
			{
				p = pm;
				// This count equals Frames, computed the same way as in AddItemRange. The pm < pe
				// check makes sure the do-while runs only when there is at least one record.
				UInt32 c = ((uint)((byte*)pe - (byte*)pm - 1) / (uint)sizeof(ANIMATEMEMORY)) + 1;
				do
				{
					// Writes the same layout that SetMemory decodes, so this output can be loaded
					// into an object with at least as many frames. A type above 8 writes nothing.
					switch (p[0].Type)
					{
						case (Byte)0:
							*pc = (byte)0;
							pc += 1;
							break;
						case (Byte)1:
							*pc = (byte)1;
							*(short*)(pc + 1) = p[0].PosX;
							*(short*)(pc + 3) = p[0].PosY;
							pc += 5;
							break;
						case (Byte)2:
							*pc = (byte)2;
							*(short*)(pc + 1) = p[0].PosX;
							*(short*)(pc + 3) = p[0].PosY;
							*(short*)(pc + 5) = p[0].Width;
							*(short*)(pc + 7) = p[0].Height;
							pc += 9;
							break;
						case (Byte)3:
							*pc = (byte)3;
							*(short*)(pc + 1) = p[0].PosX;
							*(short*)(pc + 3) = p[0].PosY;
							*(short*)(pc + 5) = p[0].Width;
							*(short*)(pc + 7) = p[0].Height;
							pc += 9;
							break;
						case (Byte)4:
							*pc = (byte)4;
							*(short*)(pc + 1) = p[0].PosX;
							*(short*)(pc + 3) = p[0].PosY;
							*(short*)(pc + 5) = p[0].Width;
							*(short*)(pc + 7) = p[0].Height;
							pc += 9;
							break;
						case (Byte)5:
							*pc = (byte)5;
							*(short*)(pc + 1) = p[0].PosX;
							*(short*)(pc + 3) = p[0].PosY;
							*(short*)(pc + 5) = p[0].Index;
							pc += 7;
							break;
						case (Byte)6:
							*pc = (byte)6;
							*(short*)(pc + 1) = p[0].PosX;
							*(short*)(pc + 3) = p[0].PosY;
							*(short*)(pc + 5) = p[0].Width;
							*(short*)(pc + 7) = p[0].Height;
							*(short*)(pc + 9) = p[0].Index;
							pc += 11;
							break;
						case (Byte)7:
							*pc = (byte)7;
							*(short*)(pc + 1) = p[0].PosX;
							*(short*)(pc + 3) = p[0].PosY;
							*(short*)(pc + 5) = p[0].Width;
							*(short*)(pc + 7) = p[0].Height;
							*(short*)(pc + 9) = p[0].Index;
							pc += 11;
							break;
						case (Byte)8:
							*pc = (byte)8;
							*(short*)(pc + 1) = p[0].PosX;
							*(short*)(pc + 3) = p[0].PosY;
							*(short*)(pc + 5) = p[0].Width;
							*(short*)(pc + 7) = p[0].Height;
							*(short*)(pc + 9) = p[0].Index;
							pc += 11;
							break;
					}
					p += 1;
					c -= 1;
				}
				while (c > 0);
			}
			// Reports the bytes actually written, which can be less than the allocated size. In
			// the example above it is 17.
			ByteSize = (Int64)pc - (Int64)_pm;
			return tm;
		}
		// An empty object gives null, and ByteSize keeps the caller's value.
		return null;
	}
	// • 获取指定下标位置元素的值，不能超过最大个数
	// 反回：指定位置的值 - TDAnimateMemoryValue
	public TDAnimateMemoryValue GetValue(Int32 Position)
	{
		TDAnimateMemoryValue Value;
		// A Position out of range returns an all-zero value, which looks the same as a zeroed
		// record.
		if (Position >= 0 && Position < this.MyFrames)
		{
			Value = new TDAnimateMemoryValue((ANIMATEMEMORY*)((byte*)this.pMem + Position * sizeof(ANIMATEMEMORY)));
			return Value;
		}
		Value = new TDAnimateMemoryValue();
		return Value;
	}
	// • 获取指定下标位置指定个数元素的内存数据，不能超过最大个数
	// 反回：指定位置的内存数据 - byte[]
	public byte[] GetValueByteArray(Int32 Position, Int32 Count)
	{
		// Copies raw 11-byte records as they sit in memory, not the compact stream. A Count of 0
		// gives an empty array, and a bad range gives null.
		if (Position >= 0 && Position + Count <= this.MyFrames)
		{
			byte[] ByteArray;
			Int32 ByteSize = Count * sizeof(ANIMATEMEMORY);
			ByteArray = new byte[ByteSize];
			IntPtr pm = (IntPtr)((byte*)this.pMem + Position * sizeof(ANIMATEMEMORY));
			Marshal.Copy(pm, ByteArray, 0, ByteSize);
			return ByteArray;
		}
		return null;
	}
	/// <summary>
	/// Dispose(true) frees the buffer directly, and Dispose(false) performs the same steps through
	/// ReleaseOnFinalize. Both clear pMem and MyFrames, so a second call does nothing.
	/// </summary>
	[HandleProcessCorruptedStateExceptions]
	protected virtual void Dispose(bool disposing)
	{
		if (disposing)
		{
			if (this.pMem != null)
			{
				CRuntime.free(this.pMem);
				this.pMem = null;
				this.MyFrames = 0;
			}
			return;
		}
		this.ReleaseOnFinalize();
	}
	public void Dispose()
	{
		this.Dispose(true);
		// Stops the finalizer from running again after an explicit dispose.
		GC.SuppressFinalize(this);
	}
}
