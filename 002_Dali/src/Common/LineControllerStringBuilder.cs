namespace Dali.Common
{
    /// <summary>
    /// Builds line controller requests as text, to be sent as they are
    /// (DCBMPrime.DCBN_DaliCommandString).
    /// </summary>
    public static class LineControllerStringBuilder
    {
        /// <summary>
        /// The request that has a glue (group) carry out an action. The code gives no number for
        /// it; it is the one after the glue requests of DCBMPrime (120 to 128).
        /// </summary>
        public const int CMD_GLUE_COMMAND = 129;

        /// <summary>
        /// "$" + controller id(3) + command(3) + length(3) + glue(3, decimal) + action code(2 hex)
        /// + action value(2 hex) + "00*"; the controller id goes in the id field, as the system
        /// commands of DaliSocket put it.
        /// </summary>
        public static string BuildDaliGlueCommand(int controllerId, byte groupId, byte actionCode, byte actionValue)
        {
            var body = groupId.ToString("000") + actionCode.ToString("X2") + actionValue.ToString("X2");
            return "$" + controllerId.ToString("000") + CMD_GLUE_COMMAND.ToString("000") + body.Length.ToString("000") + body + "00*";
        }
    }
}
