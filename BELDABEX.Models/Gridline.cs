namespace BELDABEX.Models;

/// <summary>
/// Representa una gridline (línea de referencia arquitectónica) que pasa por puntos existentes.
/// </summary>
public record struct Gridline
{
    /// <summary>
    /// Identificador único de la gridline.
    /// </summary>
    public int Id { get; private set; }
    /// <summary>
    /// Nombre descriptivo (ej: "EJE 1", "EJE A").
    /// </summary>
    public string Name { get; private set; }
    /// <summary>
    /// ID del primer punto que define la línea de referencia.
    /// </summary>
    public int P1 { get; private set; }
    /// <summary>
    /// ID del segundo punto que define la línea de referencia.
    /// </summary>
    public int P2 { get; private set; }

    /// <summary>
    /// The private setters make this constructor the only place these values are set. P1 and P2 are
    /// point Ids, not coordinates, and are stored unchecked.
    /// </summary>
    public Gridline(int id, string name, int p1, int p2)
    {
        Id = id;
        Name = name;
        P1 = p1;
        P2 = p2;
    }
}
