/// <summary>A rotation as a fixed-point unit quaternion.</summary>
public struct FixQuaternion
{
	public Fix64 x;
	public Fix64 y;
	public Fix64 z;
	public Fix64 w;

	public FixQuaternion(Fix64 x, Fix64 y, Fix64 z, Fix64 w) { this.x = x; this.y = y; this.z = z; this.w = w; }

	public static FixQuaternion identity { get { return new FixQuaternion(Fix64.Zero, Fix64.Zero, Fix64.Zero, Fix64.One); } }

	/// <summary>Rotates a vector: v + 2w(u x v) + 2u x (u x v).</summary>
	public static FixVector3 operator *(FixQuaternion q, FixVector3 v)
	{
		FixVector3 u = new FixVector3(q.x, q.y, q.z);
		Fix64 two = (Fix64)2L;
		FixVector3 t = FixVector3.Cross(u, v) * two;
		return v + t * q.w + FixVector3.Cross(u, t);
	}
}
