namespace AdministracionGlobalEntidades
{
    /// <summary>
    /// Permiso de un usuario sobre un elemento: Saates dice de qué se trata ("consorcios") e Id cuál es
    /// </summary>
    public class ClaimDto
    {
        public string Saates { get; set; }
        public int Id { get; set; }
    }
}
