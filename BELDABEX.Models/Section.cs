namespace BELDABEX.Models;

/// <summary>
/// Representa una sección transversal de un elemento estructural.
/// Es una clase abstracta implementada por subclases específicas.
/// La sección define la geometría y propiedades mecánicas del perfil.
/// </summary>
public abstract record Section
{
    /// <summary>
    /// Identificador único de la sección en el modelo.
    /// </summary>
    public int Id { get; set; }
    /// <summary>
    /// Nombre descriptivo de la sección (ej: "Viga 50x30", "Columna 40x40").
    /// </summary>
    public string Name { get; set; } = null!;
    /// <summary>
    /// Tipo geométrico de la sección transversal.
    /// </summary>
    public SecType Type { get; set; }
    /// <summary>
    /// Identificador del material asociado a esta sección.
    /// </summary>
    public int Material { get; set; }
    /// <summary>
    /// Puntos que definen el perímetro de la sección.
    /// </summary>
    public Node2D[] Points { get; protected set; }
    /// <summary>
    /// Bounding box de la sección: ancho (X) y alto (Y) máximos.
    /// </summary>
    public Node2D Size { get; protected set; }
    /// <summary>
    /// Propiedades estructurales del perfil (área, inercias, momentos plásticos).
    /// </summary>
    public SteelProfile Profile { get; set; }

    /// <summary>
    /// Copia las propiedades de otra sección a esta instancia.
    /// </summary>
    protected Section Copy(Section section)
    {
        // Only the descriptive fields and Profile are copied. Points and Size are not taken from
        // the source; GetPoints rebuilds them.
        Id = section.Id;
        Name = section.Name;
        Type = section.Type;
        this.Material = section.Material;
        Profile = section.Profile;
        // Runs last so the subclass override sees the copied values. By its contract it sets
        // Points and may overwrite the Profile just copied.
        GetPoints();
        // Returns this instance, not the argument, so callers can chain on the refreshed copy.
        return this;
    }

    /// <summary>
    /// Calcula y establece los puntos y propiedades del perfil según la geometría específica de la sección.
    /// </summary>
    public abstract void GetPoints();

    /// <summary>
    /// Aplica un factor de escala a la sección (taper).
    /// </summary>
    public abstract Section Taper(double factor);
}
