namespace GameObjectCollections.CharacterController.Fr33
{
    /// <summary>
    /// Tuning values of the Fr33 character that its states share.
    /// </summary>
    public static class Fr33ControllerDefinition
    {
        /// <summary>
        /// Largest drop from the top of the character's bounds to the top of a ledge volume that
        /// still counts as a ledge to climb; the climb snaps the character 1.8 above the ledge top.
        /// </summary>
        public static float MaxLedgeClimbHeight = 1.8f;
    }
}
