/*
 * Template shape that adds nothing to the base label and hot spots.
 */
using UnityEngine;

public class TemplateShape : TemplateCommonShape
{
}
