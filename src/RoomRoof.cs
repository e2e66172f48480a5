using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class RoomRoof : MonoBehaviour
{
    void Awake()
    {
        Dungeon dungeon = SingletonManager.Get<Dungeon>(true);
        // Without a dungeon, or with wall props disabled, the component removes itself and places
        // nothing.
        if (dungeon == null || dungeon.ShipConfig.UseWallProps == false)
        {
            UnityEngine.Object.Destroy(this);
            return;
        }

        TemplateManager templateManager = SingletonManager.Get<TemplateManager>(true);

        Renderer renderer = GetComponent<Renderer>();
        // The largest bounds extent, truncated to an int, is the span that props fill.
        int roomSize = (int)Mathf.Max(renderer.bounds.size.x, renderer.bounds.size.y, renderer.bounds.size.z);
        int offset = 0;


        WallPropData previousProp = new WallPropData();

        List<SpriteAnimationRuntime2> spriteAnimations = new List<SpriteAnimationRuntime2>();

        do
        {
            List<WallPropData> wallProps = new List<WallPropData>();
            for (int i = 0; i < templateManager.WallPropsData.Count; ++i)
            {
                if (templateManager.WallPropsData[i].Length <= roomSize - offset)
                {
                    // A 32-long prop is never placed right after another 32-long one, nor when
                    // exactly 64 units remain.
                    if (templateManager.WallPropsData[i].Length == 32 && (previousProp.Length == 32 || roomSize - offset - 64 == 0))
                    {
                        continue;
                    }

                    wallProps.Add(templateManager.WallPropsData[i]);
                }
            }

            // Stops when no prop fits the space left, so a gap can remain at the end.
            if (wallProps.Count == 0)
            {
                break;
            }

            WallPropData currentData = wallProps[UnityEngine.Random.Range(0, wallProps.Count)];
            previousProp = currentData;

            // Centres the prop on its slot. Integer division: roomSize 128, offset 0, Length 64
            // gives 32 + 0 - 64 = -32.
            float position = currentData.Length / 2 + offset - roomSize / 2;
            Vector3 propOffset = transform.parent.InverseTransformDirection(transform.right);
            Vector3 propPosition = renderer.bounds.center + propOffset * position;
            GameObject result = UnityEngine.Object.Instantiate(currentData.Prefab, propPosition, transform.rotation) as GameObject;
            result.transform.parent = transform;
            result.transform.localPosition += currentData.Prefab.transform.localPosition;

            // Each axis is flipped at random, independently.
            int xNegScale = UnityEngine.Random.Range(0, 2) % 2 == 0 ? 1 : -1;
            int yNegScale = UnityEngine.Random.Range(0, 2) % 2 == 0 ? 1 : -1;
            result.transform.localScale = new Vector3(result.transform.localScale.x * xNegScale, result.transform.localScale.y * yNegScale, result.transform.localScale.z);
            offset += currentData.Length;

            spriteAnimations.Add(result.GetComponent<SpriteAnimationRuntime2>());
        }
        while (offset < roomSize);

        for (int i = 0; i < spriteAnimations.Count; ++i)
        {
            spriteAnimations[i].OverrideClipsFromPath("SpriteAnimations/Props/OrganicProps/" + spriteAnimations[i].name.Replace("(Clone)", String.Empty) + "/", false);
        }
    }
}
