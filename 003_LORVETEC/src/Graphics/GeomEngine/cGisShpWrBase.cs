namespace LORVETEC.Graphics.GeomEngine
{
}
