namespace BELDABEX.Models;

/// <summary>
/// Coordenada 2D en el plano XY.
/// </summary>
/// <param name="X">Coordenada horizontal (metros).</param>
/// <param name="Y">Coordenada vertical o transversal (metros).</param>
public record struct Node2D(double X, double Y);
