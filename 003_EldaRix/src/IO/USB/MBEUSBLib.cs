namespace EldaRix.IO.USB
{
}
