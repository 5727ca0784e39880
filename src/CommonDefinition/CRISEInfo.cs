namespace CommonDefinition
{
    /// <summary>
    /// Sound effect cue names; a value's name is the cue passed to CRISoundPlayer.PlaySe.
    /// </summary>
    public static class CRISEInfo
    {
        public enum SEType
        {
            SE_31,
        }
    }
}
