// Stand-ins for the vehicle physics package: they hold the inputs the AI writes; nothing drives.
using UnityEngine;

public class CarControl : MonoBehaviour
{
    public int gearInput;
    public float motorInput;
    public float steerInput;
    public float brakeInput;
    public float handbrakeInput;
    public bool isAI;
    public bool onRoad = true;

    public bool isOnRoad() { return onRoad; }
}

public class CarDamage : MonoBehaviour
{
    public int bounces;

    public void DoBounce() { bounces++; }
}

public class BikeControl : MonoBehaviour
{
    public float AI_STEER;
    public float AI_ACCEL;
    public float AI_BRAKE;
    public float AI_HANDBRAKE;
    public bool onRoad = true;

    public bool isOnRoad() { return onRoad; }
}
