"""Makes the Windows desktop runtime's ReadyToRun assemblies plain IL images, so that Linux loads them
(for their types only: WPF doesn't run here). It clears the ReadyToRun flag and header of the CLI
header; the IL and metadata are left as they are."""
import struct, sys, glob, os
def strip(path):
    b = bytearray(open(path, 'rb').read())
    pe = struct.unpack_from('<I', b, 0x3c)[0]
    opt = pe + 24
    magic = struct.unpack_from('<H', b, opt)[0]
    dd = opt + (112 if magic == 0x20b else 96)
    nsec = struct.unpack_from('<H', b, pe + 6)[0]
    optsize = struct.unpack_from('<H', b, pe + 20)[0]
    sec = opt + optsize
    def rva2off(rva):
        for i in range(nsec):
            s = sec + i * 40
            vsz, va, rsz, raw = struct.unpack_from('<IIII', b, s + 8)
            if va <= rva < va + max(vsz, rsz):
                return rva - va + raw
    cli_rva, _ = struct.unpack_from('<II', b, dd + 14 * 8)
    if not cli_rva: return False
    cor = rva2off(cli_rva)
    flags = struct.unpack_from('<I', b, cor + 16)[0]
    if not flags & 0x4: return False
    struct.pack_into('<I', b, cor + 16, flags & ~0x4)
    struct.pack_into('<II', b, cor + 64, 0, 0)  # ManagedNativeHeader
    open(path, 'wb').write(bytes(b))
    return True
for f in sys.argv[1:]:
    strip(f)
