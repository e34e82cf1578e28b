/*
 * Value-type bundle of minimum speed, maximum speed and acceleration; the constructor copies each
 * argument unchanged.
 */
using UnityEngine;

public struct FScrollParams
{
	public float MinSpeed;
	public float MaxSpeed;
	public float Acceleration;

	public FScrollParams(float minSpeed, float maxSpeed, float acceleration)
	{
		MinSpeed = minSpeed;
		MaxSpeed = maxSpeed;
		Acceleration = acceleration;
	}
}
