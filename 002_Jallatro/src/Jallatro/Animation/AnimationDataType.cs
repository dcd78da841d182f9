namespace Jallatro.Animation
{
    /// <summary>
    /// Animation event types.
    /// </summary>
    public enum AnimationDataType
    {
        // beginning of animation
        AnimationStartType = 0,

        // start strike
        StartStrikeType = 1,

        // send damage to target
        DamageType = 2,

        // end of strike
        EndStrikeType = 3,

        // end of animation
        AnimationEndType = 4
    }
}
