#!/usr/bin/env python3
"""Stand-in for the row of measuring panel units at the other end of the serial line or TCP link.

Usage: panelunit.py READINGS DIR [TCPPORT]

Holds a pty and links its other side as DIR/COM1 (the kernel32 stand-in opens COM1 there when
COMM_DEVICE_DIR is DIR); with TCPPORT it also listens on 127.0.0.1:TCPPORT. It answers the
units' protocol: "OPn\\r" opens unit n (read as a number) and gives "OK\\r" when unit n exists,
nothing otherwise; a selector the open unit has gives the selector followed by its reading,
nothing else does. READINGS holds one reading a line, "unit selector reading", e.g.
"1 GG +12.500", "2 GS :17" or "1 GA ooo"; a reading that is not signed or in the ':' form goes
out after a space ("GA ooo\\r").
"""
import os
import pty
import re
import socket
import sys
import threading
import tty


def load(path):
    units = {}
    with open(path) as f:
        for line in f:
            parts = line.split()
            if len(parts) == 3 and not line.startswith("#"):
                unit, selector, reading = parts
                if reading[0] not in "+-:":
                    reading = " " + reading
                units.setdefault(int(unit), {})[selector] = reading
    return units


def serve(units, read, write):
    """Answers each line that read() brings until it brings nothing."""
    unit = None
    rest = b""
    while True:
        data = read()
        if not data:
            return
        rest += data
        lines = re.split(rb"[\r\n]", rest)
        rest = lines.pop()
        for line in lines:
            text = line.decode("ascii", "replace").strip()
            op = re.fullmatch(r"OP(\d+)", text)
            if op:
                unit = int(op.group(1))
                if unit in units:
                    write(b"OK\r")
                else:
                    unit = None
            elif unit is not None and text in units[unit]:
                write((text + units[unit][text] + "\r").encode("ascii"))


def tcp(units, port):
    server = socket.socket()
    server.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
    server.bind(("127.0.0.1", port))
    server.listen()
    while True:
        conn, _ = server.accept()
        threading.Thread(target=serve, args=(units, lambda c=conn: c.recv(1024), conn.sendall),
                         daemon=True).start()


def main():
    units = load(sys.argv[1])
    master, slave = pty.openpty()
    tty.setraw(slave)
    link = os.path.join(sys.argv[2], "COM1")
    if os.path.lexists(link):
        os.remove(link)
    os.symlink(os.ttyname(slave), link)
    if len(sys.argv) > 3:
        threading.Thread(target=tcp, args=(units, int(sys.argv[3])), daemon=True).start()
    # The slave side stays open here too, so the line stays up between the program's opens.
    serve(units, lambda: os.read(master, 1024), lambda b: os.write(master, b))


if __name__ == "__main__":
    main()
