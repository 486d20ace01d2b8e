/*
 * Subclasses PhysicsWing without adding fields or behavior.
 */
using UnityEngine;
public class PhysicsSphere : PhysicsWing
{ 


 public PhysicsSphere()
    {
    }
}
