/*
 * Drawn ball whose size follows its Radius or Weight, where weight is area times DrawingManager's
 * ballMassMultiplier. A non-positive or NaN radius removes the ball from the ball list and
 * recycles it.
 */
using System.Collections.Generic;
using DWTD4;
using UnityEngine;

public class DrawnBall : PooledObject
{
	public Renderer renderer;
#pragma warning disable
	public Rigidbody2D rigidbody;
#pragma warning disable
	public Collider2D collider;

#pragma warning restore 649
	private float radius;

	public override void OnRecycle()
    {
        base.OnRecycle();
		// Sets the field directly instead of going through Radius, so recycling does not recurse.
		radius = 0;
		rigidbody.simulated = false;
        Game.Inst.CurrentLevelSegment.CheckForButtonReleases();
    }

	public float Radius
	{
		get { return radius; }
		set
		{
			var oldRadius = radius;
            radius = value;

            if(radius <= 0 || float.IsNaN(radius))
            {                
                DrawingManager.Inst.BallInstances.Remove(this);
                Pooling.Recycle(this);
            }
            else
            {
                if(radius > 0)
                {
                    transform.localScale = Vector3.one * radius * 2;
                    AudioController.Play("Line_Draw_Ball_Make");
                    if(oldRadius > 0)
                        transform.position += Vector3.down * (oldRadius - radius);
                }
            }
         
		}
	}

	public float Weight
	{
		get
		{
			return Mathf.PI * Radius * Radius * DrawingManager.Inst.ballMassMultiplier;
		}
		set
		{
			Radius =
				Mathf.Sqrt(value / Mathf.PI / DrawingManager.Inst.ballMassMultiplier);
		}
	}
}
