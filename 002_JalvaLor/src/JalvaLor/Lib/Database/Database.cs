namespace JalvaLor.Lib.Database
{
}
