/*
 * Moves a laser object along a straight path from a start point to an end point, then sideways
 * from the end along a perpendicular offset, and destroys it when that second leg is done. Init
 * resolves the points through LaserMinigame, picks a perpendicular or randomly angled beam and
 * places the object. Update does nothing until Init has run. The beam angle sets how fast the
 * second leg advances compared with the continued forward motion.
 */
using UnityEngine;
using Mirror;

public class Laser : NetworkBehaviour
{
    private const string LASER_BEAM_PERPENDICULAR = "PERPENDICULAR";
    private const string LASER_BEAM_ANGLE = "ANGLE";

    /// <summary>
    /// These are the direction types Init accepts, and any other value in the data falls back to
    /// PERPENDICULAR.
    /// </summary>
    private string[] ValidLaserBeamDirectionTypes = new string[]
    {
        LASER_BEAM_PERPENDICULAR,
        LASER_BEAM_ANGLE
    };

    private System.Random RANDOM = new System.Random();

    /// <summary>
    /// These bound the random beam rotation, and Random.Next excludes the upper bound, so angles
    /// run from -20 to 19 degrees.
    /// </summary>
    private int NegativeAngle = -20;

    private int PositiveAngle = 20;

    private bool LaserInitialized;

    [System.Serializable]
    public class _LaserData
    {
        public _LaserSpawn spawn;

        public string laser_beam_direction_type = LASER_BEAM_PERPENDICULAR;

        public float laser_movement_speed = 2f;

        public int laser_beam_type = 1;

        [System.Serializable]
        public class _LaserSpawn
        {
            public float time = 1f;
            public string from = "";
            public string to = "";
            public float horizontal = .5f;
            public float vertical = .5f;
        }

    }

    private GameObject LaserType;

    private GameObject LaserInstance;
    private EGA_Laser LaserScript;
    private string LaserBeamDirectionType;
    private float LaserDistanceToTravelPath1;
    private float LaserDistanceToTravelPath2;
    private float LaserBeamAngle;
    private float LaserMovingSpeed;

    private Vector3 LaserStartVector;
    private Vector3 LaserEndVector;
    private Vector3 LaserBeamEndVector;
    private Vector3 LaserBeamDirectionVector;
    private Vector3 LaserMovementDirectionVector;
    private Vector3 LaserMovementDirectionPerpendicularVector;
    /// <summary>
    /// Starts at the start point and advances along the movement direction every frame, including
    /// past the end point, and its distance beyond the end drives the second leg.
    /// </summary>
    private Vector3 LaserMovementDirectionExtensionHelperVector;

    /// <summary>
    /// Rotation that looks along the beam direction computed in Init.
    /// </summary>
    public Quaternion RotationQuaternion;

    public void Init(_LaserData LaserData)
    {
        LaserType = LaserMinigame.GetLaserRendererTypeByIndex(LaserData.laser_beam_type);

        LaserBeamDirectionType = System.Linq.Enumerable.Contains(ValidLaserBeamDirectionTypes, LaserData.laser_beam_direction_type) ? LaserData.laser_beam_direction_type : LASER_BEAM_PERPENDICULAR;

        var LaserDirectionTuple = LaserMinigame.GetTupleOfPossibleLaserMovingDirections(LaserData.spawn.from,LaserData.spawn.to);
        LaserStartVector = LaserDirectionTuple.Item1;
        LaserEndVector = LaserDirectionTuple.Item2;
        // The third point becomes an offset from the start, which sets both the direction and the
        // length of the second leg.
        LaserMovementDirectionPerpendicularVector = LaserDirectionTuple.Item3 - LaserStartVector;

        LaserMovementDirectionVector = LaserEndVector - LaserStartVector;
        LaserBeamEndVector = LaserMovementDirectionVector + LaserMovementDirectionPerpendicularVector;
        LaserMovementDirectionExtensionHelperVector = LaserStartVector;
        LaserMovingSpeed = LaserData.laser_movement_speed;
        LaserDistanceToTravelPath1 = LaserMovementDirectionVector.magnitude;
        LaserDistanceToTravelPath2 = LaserMovementDirectionPerpendicularVector.magnitude;


        Vector3 LaserBeamDirectionVector = Vector3.zero;

        if (LaserBeamDirectionType == LASER_BEAM_PERPENDICULAR)
        {
            LaserBeamDirectionVector = LaserMovementDirectionPerpendicularVector;
            // With a second leg of zero length, the object is destroyed as soon as it reaches the
            // end point.
            LaserDistanceToTravelPath2 = 0f;
        }

        if (LaserBeamDirectionType == LASER_BEAM_ANGLE)
        {
            // Rotates the vector from end back to start, plus the offset, about the up axis by the
            // random angle.
            LaserBeamDirectionVector = Quaternion.AngleAxis(RANDOM.Next(NegativeAngle, PositiveAngle), Vector3.up) * (LaserStartVector - LaserEndVector + LaserMovementDirectionPerpendicularVector);
        }

        // This is the angle between the beam and the backward movement direction, and Update uses
        // its tangent to scale the second leg.
        LaserBeamAngle = Vector3.Angle(LaserBeamDirectionVector, -LaserMovementDirectionVector);
        RotationQuaternion = Quaternion.LookRotation(LaserBeamDirectionVector);

        gameObject.transform.position = LaserMovementDirectionExtensionHelperVector;
        gameObject.transform.GetChild(0).transform.position = gameObject.transform.position;
        LaserInitialized = true;
    }

    /// <summary>
    /// Returns 1 for positive input and -1 for zero or negative input.
    /// </summary>
    private float Normalize(float n)
    {
        if(n > 0)
        {
            return 1;
        }
 
        return -1;
    }

    void Update()
    {
        if (!LaserInitialized)
        {
            return;
        }
        var LaserHeadMovedDistanceFromStartPosition = gameObject.transform.position - LaserStartVector;
        var LaserMovedDistance1 = LaserHeadMovedDistanceFromStartPosition.magnitude;

        var LaserHeadMovedDistanceFromEndPosition = gameObject.transform.position - LaserEndVector;
        var LaserMovedDistance2 = LaserHeadMovedDistanceFromEndPosition.magnitude;
        var CurrentLaserMovementDirectionVector = LaserMovementDirectionVector.normalized;
        var LaserMovementVectorToAdd = CurrentLaserMovementDirectionVector * LaserMovingSpeed * Time.deltaTime;

        LaserMovementDirectionExtensionHelperVector += LaserMovementVectorToAdd;

        // Once the head is at least the first path's length from the start, it follows the second
        // leg instead.
        if (LaserMovedDistance1 >= LaserDistanceToTravelPath1)
        {
            var DistanceHelperVector = LaserMovementDirectionExtensionHelperVector - LaserEndVector;
            // The sideways offset is tan(angle) times how far the helper has gone past the end, so
            // at 45 degrees each unit forward moves the head one unit sideways.
            var DistanceHelper = Mathf.Tan(LaserBeamAngle * Mathf.Deg2Rad) * (DistanceHelperVector.magnitude);

            if (LaserMovedDistance2 >= LaserDistanceToTravelPath2 || ((LaserMovedDistance2 - LaserDistanceToTravelPath2) < 0.1f && (LaserMovedDistance2 - LaserDistanceToTravelPath2) > 0))
            {
                GameObject.Destroy(gameObject);
            }
            else
            {
                var LaserMovementDirectionPerpendicularVectorNormalized = LaserMovementDirectionPerpendicularVector.normalized;
                gameObject.transform.position = LaserEndVector + LaserMovementDirectionPerpendicularVectorNormalized * DistanceHelper;
            }
        }
        else
        {
            gameObject.transform.position += LaserMovementVectorToAdd;
        }
    }
}
