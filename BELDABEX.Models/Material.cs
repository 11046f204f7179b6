namespace BELDABEX.Models;

/// <summary>
/// Representa un material de construcción (acero, concreto, etc.) con sus propiedades mecánicas.
/// </summary>
/// <param name="Id">Identificador único del material.</param>
/// <param name="Type">Tipo de material.</param>
/// <param name="Class">Clase o grado del material (ej: "A36", "Fc'21").</param>
/// <param name="E">
/// Módulo de elasticidad (Young) en kg/cm².
/// Acero: ~2.1e6 kg/cm², Concreto 210kg/cm²: ~184207 kg/cm².
/// </param>
/// <param name="Ni">Coeficiente de Poisson (adimensional, típico: 0.3 para acero, 0.2 para concreto).</param>
/// <param name="G">
/// Peso específico en kN/m³; la densidad de masa es G / 9.80665, en t/m³.
/// </param>
/// <param name="Fc">
/// Resistencia a compresión especificada (fc') en kg/cm².
/// </param>
/// <param name="Ft">
/// Resistencia a tracción especificada (ft) en kg/cm².
/// Para concreto típicamente 0.10-0.15 * fc'.
/// </param>
/// <param name="Eps">
/// Deformación a compresión pico (epsilon_c) en adimensional.
/// Concreto normal: 0.002, Acero: 0.002.
/// </param>
public record struct Material(int Id, MaterialType Type, string Class, double E, double Ni, double G, double Fc, double Ft, double Eps);
