/*
 * One row of item master data: id and display fields, attack value, stage drop range, loop minimum
 * and weight, a special drop condition with its threshold, a gacha weight, and two URL fields. The
 * setters are private, so other code cannot assign these values.
 */
using UnityEngine;

[System.SerializableAttribute]
public class ItemMaster : MasterBase
{
    public int id { get; private set; }
    public string name { get; private set; }
    public int rarity { get; private set; }
    public string image { get; private set; }
    public string description { get; private set; }
    public decimal attack_num { get; private set; }
    public int pop_stage_min { get; private set; }
    public int pop_stage_max { get; private set; }
    public int pop_loop_min { get; private set; }
    public int pop_stage_weight { get; private set; }
    public string pop_condition_type { get; private set; }
    public decimal pop_condition_num { get; private set; }
    public int pop_gacha_weight { get; private set; }
    public string ios_url { get; private set; }
    public string an_url { get; private set; }
    public string hint_image { get; private set; }
}
