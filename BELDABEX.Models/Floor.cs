namespace BELDABEX.Models;

/// <summary>
/// Representa una planta o nivel del edificio.
/// </summary>
/// <param name="Id">Identificador único del piso (índice basado en 1).</param>
/// <param name="Name">Nombre descriptivo del piso (ej: "Planta Baja", "Nivel 1").</param>
/// <param name="Level">Cota altimétrica en metros (campo informativo).</param>
/// <param name="Height">
/// Altura libre del piso en metros.
/// </param>
public record struct Floor(int Id, string Name, double Level, double Height);
