/*
 * A server-side stack of randomly coloured capture cubes that sinks one cube size each time its
 * bottom cube breaks, and despawns once every cube is gone. Its team decides its damage layer, and
 * each cube takes it as its pillar.
 */
using Unity.Netcode;
using UnityEngine;
public class CapturePillar : NetworkBehaviour, IDamageSource, IRoundEphemeral
{
    [SerializeField]
    private int _cubeCount;
    [SerializeField]
    private float _cubeSize;
    [SerializeField]
    private float _cubeGravity;
    [SerializeField]
    private ChromaSelect<GameObject> _cubes;
    [SerializeField]
    private bool _forBlack;
    private CaptureCube[] _pillarCubes;
    private int _bottomIndex = 0;
    private float _startBottom;
    public short DamageLayer {
        get
        {
            if(_forBlack)
            {
                return 0;
            }
            return 1;
        }
    }
    Transform IDamageSource.transform
    {
        get
        {
            return transform;
        }
    }
    NetworkObject IRoundEphemeral.NetworkObject
    {
        get
        {
            return NetworkObject;
        }
    }
    private void Start()
    {
        if(IsServer)
        {
            _pillarCubes = new CaptureCube[_cubeCount];
            _startBottom = transform.position.y;
            for(int val = 0; val < _cubeCount; val++)
            {
                // Integer Random.Range excludes 4, so only chroma values 1 to 3 are picked.
                GameObject targetCube = _cubes[(Chroma)Random.Range(1, 4)];
                _pillarCubes[val] = Instantiate
                (
                    targetCube,
                    transform.position + _cubeSize * val * Vector3.up,
                    transform.rotation
                ).GetComponent<CaptureCube>();
                _pillarCubes[val].Pillar = this;
                _pillarCubes[val].NetworkObject.Spawn(false);
                // Parenting makes each spawned cube move with the sinking pillar.
                _pillarCubes[val].transform.parent = transform;
            }
            _pillarCubes[0].AtBottom = true;
        }
    }
    private void FixedUpdate()
    {
        if(IsServer)
        {
            // A destroyed cube compares equal to null, so the index moves up one per tick. With 3
            // cubes, losing index 2 brings the index to 3 and despawns the pillar.
            if(_pillarCubes[_bottomIndex] == null)
            {
                _bottomIndex++;
                if(_bottomIndex >= _cubeCount)
                {
                    NetworkObject.Despawn(true);
                    return;
                }
                _pillarCubes[_bottomIndex].AtBottom = true;
            }
            // The pillar falls by the gravity step each tick until it is one cube size lower per
            // lost cube. For example, a size of 1 and an index of 2 stop it 2 below its start.
            if(transform.position.y > _startBottom - _cubeSize * _bottomIndex)
            {
                transform.position += Vector3.down * _cubeGravity;
            }
        }
    }
}
