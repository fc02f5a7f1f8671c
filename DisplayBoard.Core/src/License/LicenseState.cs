namespace DisplayBoard.Core.License
{
    public enum LicenseState
    {
        /// <summary>
        /// Default value, so an unset state is None rather than Valid.
        /// </summary>
        None,
        /// <summary>
        /// There is no license file or the file content is tampered.
        /// </summary>
        Invalid,
        /// <summary>
        /// The license is expired due to time constraint.
        /// </summary>
        Expired,
        /// <summary>
        /// Required module is missing.
        /// </summary>
        ModuleMissing,
        /// <summary>
        /// The license is valid.
        /// </summary>
        Valid,
    }
}
