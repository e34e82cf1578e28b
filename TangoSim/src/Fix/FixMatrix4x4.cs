/// <summary>
/// An affine fixed-point transform matrix (rotation and scale in the 3x3 part, translation in the last
/// column; the bottom row is always 0 0 0 1).
/// </summary>
public struct FixMatrix4x4
{
	public Fix64 m00, m01, m02, m03;
	public Fix64 m10, m11, m12, m13;
	public Fix64 m20, m21, m22, m23;

	/// <summary>
	/// Built through TRS with zero position, no rotation and unit scale, which gives ones on the
	/// diagonal and zeros elsewhere.
	/// </summary>
	public static FixMatrix4x4 identity { get { return TRS(FixVector3.zero, FixQuaternion.identity, FixVector3.one); } }

	/// <summary>Translation, then rotation, then scale, as a point is mapped: T * R * S.</summary>
	public static FixMatrix4x4 TRS(FixVector3 pos, FixQuaternion rotation, FixVector3 scale)
	{
		// Each column is a local axis that is scaled and then rotated: with no rotation and scale
		// (2,3,4), the 3x3 part is the diagonal 2, 3, 4.
		FixVector3 cx = rotation * new FixVector3(scale.x, Fix64.Zero, Fix64.Zero);
		FixVector3 cy = rotation * new FixVector3(Fix64.Zero, scale.y, Fix64.Zero);
		FixVector3 cz = rotation * new FixVector3(Fix64.Zero, Fix64.Zero, scale.z);
		// Only three rows are stored; the fixed bottom row is implied.
		FixMatrix4x4 m = new FixMatrix4x4();
		m.m00 = cx.x; m.m01 = cy.x; m.m02 = cz.x; m.m03 = pos.x;
		m.m10 = cx.y; m.m11 = cy.y; m.m12 = cz.y; m.m13 = pos.y;
		m.m20 = cx.z; m.m21 = cy.z; m.m22 = cz.z; m.m23 = pos.z;
		return m;
	}

	public FixMatrix4x4 inverse
	{
		get
		{
			// These are the transposed cofactors (the adjugate) of the 3x3 part, so dividing each
			// one by the determinant gives the inverse.
			Fix64 c00 = m11 * m22 - m12 * m21, c01 = m02 * m21 - m01 * m22, c02 = m01 * m12 - m02 * m11;
			Fix64 c10 = m12 * m20 - m10 * m22, c11 = m00 * m22 - m02 * m20, c12 = m02 * m10 - m00 * m12;
			Fix64 c20 = m10 * m21 - m11 * m20, c21 = m01 * m20 - m00 * m21, c22 = m00 * m11 - m01 * m10;
			// Expansion along the first row; a zero determinant makes the divisions below throw
			// DivideByZeroException through Fix64.
			Fix64 det = m00 * c00 + m01 * c10 + m02 * c20;
			FixMatrix4x4 r = new FixMatrix4x4();
			r.m00 = c00 / det; r.m01 = c01 / det; r.m02 = c02 / det;
			r.m10 = c10 / det; r.m11 = c11 / det; r.m12 = c12 / det;
			r.m20 = c20 / det; r.m21 = c21 / det; r.m22 = c22 / det;
			// A point maps as A*p + t, so the inverse maps q to A^-1*q - A^-1*t, which is why the
			// translation is inverted and negated.
			FixVector3 t = -r.MultiplyVector(new FixVector3(m03, m13, m23));
			r.m03 = t.x; r.m13 = t.y; r.m23 = t.z;
			return r;
		}
	}

	/// <summary>
	/// Applies only the 3x3 part, so translation never affects directions.
	/// </summary>
	public FixVector3 MultiplyVector(FixVector3 v)
	{
		return new FixVector3(m00 * v.x + m01 * v.y + m02 * v.z, m10 * v.x + m11 * v.y + m12 * v.z, m20 * v.x + m21 * v.y + m22 * v.z);
	}

	public FixVector3 MultiplyPoint(FixVector3 p) { return MultiplyVector(p) + new FixVector3(m03, m13, m23); }
}
