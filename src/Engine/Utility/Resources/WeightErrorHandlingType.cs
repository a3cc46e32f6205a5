namespace PolicingRedefined.Engine.Utility.Resources
{
    /// <summary>
    /// SetWeightToOne is 0, so an unset value falls back to setting the weight to one.
    /// </summary>
    internal enum WeightErrorHandlingType
    {
        /// <summary>
        /// The default behaviour. This value sets the weight of an element to one and continues the setup.
        /// </summary>
        SetWeightToOne,
        /// <summary>
        /// This type throws a ref exception when trying to add an element with a weight of zero.
        /// </summary>
        ThrowExceptionOnAdd
    }
}
