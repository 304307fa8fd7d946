namespace AlvoLor.Input.Trackers
{
}
