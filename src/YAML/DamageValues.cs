/*
 * Per-damage-type amounts for AttackStats.Damage; each is nullable, so a type left out stays null
 * rather than zero.
 */
namespace LoTRStuff.YAML;

public class DamageValues
{
    public float? True { get; set; }
    public float? Slash { get; set; }
    public float? Pierce { get; set; }
    public float? Blunt { get; set; }
    public float? Chop { get; set; }
    public float? Pickaxe { get; set; }
    public float? Fire { get; set; }
    public float? Poison { get; set; }
    public float? Frost { get; set; }
    public float? Lightning { get; set; }
    public float? Spirit { get; set; }
}
