namespace Talmero.App.Render
{
}
