using UnityEngine;

public class FenceCollider : CObject 
{
	//
	// Fence, subclasses CObject so that splitscreen players can see the fence properly.
	//

	private bool bumbled = false;			// Has the car Bumbled your fence?
	public Vector3 zpivotLeft = new Vector3(-2.6f, 0.88f, 0);	// The center of the left pledge, this is the only coordinate we need to know, made public instead of just
																// the property so that it is accessible in the inspector for easier tweaking.
	public Vector3 zpivotRight = new Vector3(2.6f, 0.88f, 0);	// Same as above but for the right pledge!

	[HideInInspector]
	public Vector3 worldHandleLeft = Vector3.left;				// The rotated position of the left pledge, just the worldPivotLeft plus the world space right vector of this object
																// made public instead of just the property so that it is accessible in the inspector for easier tweaking.

	[HideInInspector]
	public Vector3 worldHandleRight = Vector3.right;			// Same as above but for the right pledge!

	public float sqrVel = 30.0f;								// The squared velocity at which the car can bumble the fence.
	public static bool pendingHit = false; // A static bool to check if there is a fence awaiting a respawn!

	// World space properties that return the local space converted into world space based on the transform of this gameobject.
    // They have set properties too that allow you to set the world space position and instead it will set the local space position based on the world space transform.
	#region Transformed Spaces (Probably don't need to be edited)
	public Vector3 worldPivotLeft
	{
		get 
		{
			return transform.TransformPoint(this.zpivotLeft);
		}
		
		set
		{
			this.zpivotLeft = transform.InverseTransformPoint(value);
		}
	}
	public Vector3 worldPivotRight
	{
		get 
		{
			return transform.TransformPoint(this.zpivotRight);
		}
		
		set
		{
			this.zpivotRight = transform.InverseTransformPoint(value);
		}
	}	
	#endregion

    // Returns the current local space of this fence
	#region Local Space (Probably don't need to be edited)
	public Vector3 localPivotLeft
	{
		get 
		{
			return this.zpivotLeft;
		}
		
		set
		{
			this.zpivotLeft = value;
		}
	}
	public Vector3 localPivotRight
	{
		get 
		{
			return this.zpivotRight;
		}
		
		set
		{
			this.zpivotRight = value;
		}
	}
	#endregion

    // Findes the first rigidbody attached to gameobject
	public Rigidbody findRigidParent (Transform t)
	{
		// Walks up the parent chain until a Rigidbody is found, so a hit on a child collider
		// resolves to the body that owns it. Returns null when no ancestor has one.
		if(t.rigidbody != null)
		{
			return t.rigidbody;
		}
		else if(t.parent != null)
		{
			return findRigidParent(t.parent);	
		}
		
		return null;
	}
	
	public override void Start () 
	{
		// The static flag is cleared whenever any fence starts, so a hit that was pending from an
		// earlier scene does not carry over.
		pendingHit = false;
		
		base.Start ();
		
		// Fences that are not always enabled start hidden, kinematic and as triggers until
		// stateChanged turns them on.
		if(!m_alwaysEnabled)
		{
			showMesh(false);
			
			rigidbody.isKinematic 	= true;
			collider.isTrigger 		= true;
		}
	}
	
	public override void stateChanged(bool currVal)
	{
		base.stateChanged(currVal);
		
		// A fence that was already knocked over is destroyed when it is re-enabled, rather than
		// being shown again in its fallen pose.
		if(currVal && bumbled)
		{
			Object.Destroy(gameObject);
			return;
		}
		
		// While disabled the fence does not simulate or block, because it is kinematic and a
		// trigger; enabling it reverses both.
		rigidbody.isKinematic 	= !currVal;
		collider.isTrigger 		= !currVal;
	}
	
	
	// ALL FENCES MUST BE ON IGNORE RAYCAST LAYER
	public void OnCollisionEnter (Collision c)
	{
		// Only the first qualifying hit counts. After that bumbled stays true and later collisions
		// are ignored.
		if(!bumbled)
		{
			// Special null case that I don't quite know why it occurs.
			if(c != null)
			{
				if(c.gameObject == null)
				{
					return;
				}
			}
			
			// Check for a null collider, this can occur using my method for checking fences very close to the player.
			if(c == null || (c != null && c.relativeVelocity.sqrMagnitude > sqrVel))
			{
				pendingHit = true;

				bumbled = true;
				
				if(rigidbody == null)
				{
					// A Rigidbody is added if none exists, so that the constraints and
					// interpolation below have a body to act on.
					gameObject.AddComponent<Rigidbody>();
				}

				// Moving to the Default layer makes the fallen fence visible to raycasts again,
				// since standing fences sit on Ignore Raycast.
				gameObject.layer = LayerMask.NameToLayer("Default");
				
				// Clearing every constraint lets the fence topple and spin freely.
				rigidbody.constraints 		= RigidbodyConstraints.None;
				rigidbody.interpolation 	= RigidbodyInterpolation.Interpolate;	
			}
		}
	}
}
