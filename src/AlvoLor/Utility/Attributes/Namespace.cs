namespace AlvoLor.Utility.Attributes
{
}
