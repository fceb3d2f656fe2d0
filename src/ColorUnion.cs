/*
 * Overlays sixteen bytes and four floats on the same 16 bytes of storage, so each float can be
 * written and read back as its four bytes, or the reverse.
 */
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Explicit)]
internal struct ColorUnion
{
	[FieldOffset(0)]
	public byte Byte0;

	[FieldOffset(1)]
	public byte Byte1;

	[FieldOffset(2)]
	public byte Byte2;

	[FieldOffset(3)]
	public byte Byte3;

	[FieldOffset(4)]
	public byte Byte4;

	[FieldOffset(5)]
	public byte Byte5;

	[FieldOffset(6)]
	public byte Byte6;

	[FieldOffset(7)]
	public byte Byte7;

	[FieldOffset(8)]
	public byte Byte8;

	[FieldOffset(9)]
	public byte Byte9;

	[FieldOffset(10)]
	public byte Byte10;

	[FieldOffset(11)]
	public byte Byte11;

	[FieldOffset(12)]
	public byte Byte12;

	[FieldOffset(13)]
	public byte Byte13;

	[FieldOffset(14)]
	public byte Byte14;

	[FieldOffset(15)]
	public byte Byte15;

	/// <summary>
	/// Shares storage with Byte0 to Byte3; which byte holds which part of the float follows the
	/// machine's byte order.
	/// </summary>
	[FieldOffset(0)]
	public float Float0;

	[FieldOffset(4)]
	public float Float4;

	[FieldOffset(8)]
	public float Float8;

	[FieldOffset(12)]
	public float Float12;
}
