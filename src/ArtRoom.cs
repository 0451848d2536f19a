/*
 * Switches a room between its lit and dark versions by toggling two child objects. It registers
 * itself with the ArtHouse above it on Awake. It also gives a position from which to project a
 * monster shadow in either lighting state, falling back to a Light found under the matching child.
 */
using UnityEngine;

public class ArtRoom : MonoBehaviour {
    public GameObject litChild;
    public GameObject darkChild;
    public Transform monsterShadowProjectorLit;
    public Transform monsterShadowProjectorDark;

    void Awake()
    {
        // Needs an ArtHouse on this object or a parent, and the GameObject's name is the key it is
        // stored under.
        ArtHouse artHouse = GetComponentInParent<ArtHouse>();
        artHouse.SetRoom(name, this);
    }

    public void Light(bool b, bool start)
    {
        if (litChild == null || darkChild == null)
        {
            Debug.LogError("" + name + " has unassigned light or dark ");
            return;
        }
        // When one object serves as both versions, it stays active whatever b is; start is not
        // read here.
        if (litChild == darkChild)
        {
            litChild.SetActive(true);
        }
        else
        {
            litChild.SetActive(b);
            darkChild.SetActive(!b);
        }
    }

    public Vector3 GetMonsterShadowLight(bool lit)
    {
        if (lit && monsterShadowProjectorLit)
        {
            return monsterShadowProjectorLit.position;
        }
        else if (!lit && monsterShadowProjectorDark)
        {
            return monsterShadowProjectorDark.position;
        }

        GameObject roomtoSearch = null;
        if (lit)
            roomtoSearch = litChild;
        else
            roomtoSearch = darkChild;

        // A missing child for the requested state skips the search and leads to the error and
        // Vector3.zero.
        Light l = roomtoSearch ? roomtoSearch.GetComponentInChildren<Light>() : null;
        if (l)
            return l.transform.position;

        Debug.LogError("" + name + " has no assigned light projectors and no lights when lit " + lit);
        return Vector3.zero;
    }
}
