namespace Ralnovex.Battery
{
}
