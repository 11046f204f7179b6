namespace BELDABEX.Models;

/// <summary>
/// Representa un nodo estructural (junction point) en el modelo tridimensional.
/// Un Point siempre posee un Floor y un Node espacial.
/// </summary>
public record struct Point
{
    /// <summary>
    /// Identificador único del nodo (índice basado en 1).
    /// </summary>
    public int Id { get; private set; }
    /// <summary>
    /// Identificador del piso al que pertenece este nodo.
    /// </summary>
    public int Floor { get; private set; }
    /// <summary>
    /// Coordenada espacial 3D del nodo en el espacio del edificio.
    /// </summary>
    public Node3D Node { get; private set; }

    /// <summary>
    /// Floor holds a floor Id, not a Floor value. Node3D is a value type, so this record keeps its
    /// own copy of the node.
    /// </summary>
    public Point(int id, int floor, Node3D node)
    {
        Id = id;
        this.Floor = floor;
        Node = node;
    }
}
