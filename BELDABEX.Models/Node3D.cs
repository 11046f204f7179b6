namespace BELDABEX.Models;

/// <summary>
/// Coordenada 3D en el espacio cartesiano.
/// </summary>
/// <param name="X">Coordenada horizontal (metros).</param>
/// <param name="Y">Coordenada transversal/vertical (metros).</param>
/// <param name="Z">Coordenada vertical altimétrica (metros).</param>
public record struct Node3D(double X, double Y, double Z);
