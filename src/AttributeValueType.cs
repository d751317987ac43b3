namespace Solritra
{
    public enum AttributeValueType
    {
        /// <summary>
        /// Simple attribute
        /// </summary>
        Simple = 0,

        /// <summary>
        /// Associated to another product (used when "ProductAttribute.AttributeControlType" = ReadonlyCheckboxes)
        /// </summary>
        AssociatedToProduct = 10,
    }
}
