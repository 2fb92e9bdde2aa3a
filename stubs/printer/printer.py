#!/usr/bin/env python3
# Stand-in for a network receipt printer (raw TCP, port 9100, ESC/POS). Each connection's bytes go
# to OUT/NNNN.bin; the raster blocks of that connection (GS v 0) are stacked into OUT/NNNN.pbm so
# the printed ticket can be looked at.
# Usage: python3 stubs/printer/printer.py [--port 9100] [--out stubs/printer/out]
import argparse
import os
import socket
import threading

parser = argparse.ArgumentParser(description="receipt printer stand-in")
parser.add_argument("--port", type=int, default=9100)
parser.add_argument("--out", default=os.path.join(os.path.dirname(os.path.abspath(__file__)), "out"))
args = parser.parse_args()
os.makedirs(args.out, exist_ok=True)

lock = threading.Lock()
numbers = [int(n[:4]) for n in os.listdir(args.out) if n[:4].isdigit()]
counter = [max(numbers, default=0)]


def raster_blocks(data):
    """(bytes per row, rows, bits) of each GS v 0 block in data."""
    blocks = []
    i = 0
    while i + 8 <= len(data):
        if data[i:i + 3] == b"\x1dv0":
            width = data[i + 4] + data[i + 5] * 256
            height = data[i + 6] + data[i + 7] * 256
            bits = data[i + 8:i + 8 + width * height]
            blocks.append((width, height, bits.ljust(width * height, b"\0")))
            i += 8 + width * height
        else:
            i += 1
    return blocks


def write_pbm(path, blocks):
    """All blocks one under another as a P4 bitmap (1 = black, as in ESC/POS)."""
    width = max(b[0] for b in blocks)
    rows = []
    for w, h, bits in blocks:
        for y in range(h):
            rows.append(bits[y * w:(y + 1) * w].ljust(width, b"\0"))
    with open(path, "wb") as f:
        f.write(b"P4\n%d %d\n" % (width * 8, len(rows)))
        f.write(b"".join(rows))


def serve(conn, addr):
    with lock:
        counter[0] += 1
        name = os.path.join(args.out, "%04d" % counter[0])
    data = bytearray()
    with conn:
        while True:
            chunk = conn.recv(65536)
            if not chunk:
                break
            data += chunk
    with open(name + ".bin", "wb") as f:
        f.write(data)
    blocks = raster_blocks(bytes(data))
    if blocks:
        write_pbm(name + ".pbm", blocks)
    print("%s: %d bytes from %s, %d raster blocks" % (name, len(data), addr[0], len(blocks)), flush=True)


server = socket.socket(socket.AF_INET, socket.SOCK_STREAM)
server.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
server.bind(("127.0.0.1", args.port))
server.listen(16)
print("printer stand-in on 127.0.0.1:%d, output in %s" % (args.port, args.out), flush=True)
try:
    while True:
        c, a = server.accept()
        threading.Thread(target=serve, args=(c, a), daemon=True).start()
except KeyboardInterrupt:
    pass
