#!/usr/bin/env python3
"""Stand-in for an XBee radio and its remote nodes: a device, which is not rebuilt here.

    python3 stubs/xbee_radio.py PORT [--nodes N]

Opens a pseudo-terminal, links it as COM<PORT> in the current folder (XBeeClient's "COM" + n opens
that link) and plays the local radio in API mode without escapes, with N remote nodes:
- an AT command (0x08) gets an AT response (0x88): SH, SL, MY and NP answer the radio's own values,
  ND answers one frame per remote node, any other command answers status 2 (Invalid Command);
- a transmit request (0x10) to broadcast or to a node is delivered and printed, its multipart
  header decoded, and answered by a transmit status (0x8B): delivery 0x00, or 0x24 for an unknown
  address; a frame id of 0 gets no status.
Lines on standard input make node 1 send to the host, split as MultipartMessageBuilder splits:
'string TEXT', 'data HEX' or 'picture FILE'. The link is removed at the end of the input or on
Ctrl-C.
"""
import argparse
import os
import pty
import select
import sys
import tty

BROADCAST = 0x000000000000FFFF
MAX_PAYLOAD = 78
TYPES = {0: "String", 1: "Picture", 2: "Data"}
# Bytes that API mode with escapes would have to escape; no address here holds them.
RESERVED = {0x7D, 0x7E, 0x11, 0x13}
LOCAL = {"SH": bytes.fromhex("0012A200"), "SL": bytes.fromhex("40B05020"),
         "MY": bytes.fromhex("0000"), "NP": bytes.fromhex("54")}


def say(text):
    print(text, flush=True)


def frame(body):
    return bytes([0x7E, len(body) >> 8, len(body) & 0xFF]) + body + bytes([0xFF - (sum(body) & 0xFF)])


def free_values(count, start, size):
    """The first count values from start whose bytes hold none of the reserved ones."""
    values, value = [], start
    while len(values) < count:
        if not RESERVED & set(value.to_bytes(size, "big")):
            values.append(value)
        value += 1
    return values


class Node:
    def __init__(self, number, low, my):
        self.identifier = "NODE%d" % number
        self.sh, self.sl, self.my = 0x0012A200, low, my

    def address(self):
        return self.sh.to_bytes(4, "big") + self.sl.to_bytes(4, "big")


class Radio:
    def __init__(self, master, count):
        self.master = master
        lows, mys = free_values(count, 0x40B05021, 4), free_values(count, 0x1A21, 2)
        self.nodes = [Node(i + 1, lows[i], mys[i]) for i in range(count)]
        self.received = b""
        self.parts = {}

    def write(self, data):
        while data:
            data = data[os.write(self.master, data):]

    def read_from_host(self, data):
        self.received += data
        while True:
            start = self.received.find(b"\x7E")
            if start < 0:
                self.received = b""
                return
            self.received = self.received[start:]
            if len(self.received) < 3:
                return
            length = (self.received[1] << 8) + self.received[2]
            if len(self.received) < length + 4:
                return
            body, checksum = self.received[3:3 + length], self.received[3 + length]
            self.received = self.received[length + 4:]
            if (sum(body) + checksum) & 0xFF != 0xFF:
                say("dropped a frame with a bad checksum")
            elif body[0] == 0x08:
                self.at_command(body[1], body[2:4])
            elif body[0] == 0x10:
                self.transmit_request(body)

    def at_command(self, frame_id, command):
        head = bytes([0x88, frame_id]) + command
        name = command.decode("ascii", "replace")
        if name in LOCAL:
            self.write(frame(head + b"\x00" + LOCAL[name]))
        elif name == "ND":
            for node in self.nodes:
                self.write(frame(head + b"\x00" + node.my.to_bytes(2, "big") + node.address()
                                 + node.identifier.encode("ascii") + b"\x00"
                                 + bytes.fromhex("FFFE" "01" "00" "C105" "101E")))
        else:
            self.write(frame(head + b"\x02"))
        say("AT %s answered" % name)

    def transmit_request(self, body):
        frame_id, destination, data = body[1], int.from_bytes(body[2:10], "big"), body[14:]
        node = next((n for n in self.nodes if (n.sh << 32) + n.sl == destination), None)
        target = "broadcast" if destination == BROADCAST else node and node.identifier
        if target:
            self.deliver(target, data)
        else:
            say("no node at %016X" % destination)
        if frame_id:
            my = node.my if node else 0xFFFE
            self.write(frame(bytes([0x8B, frame_id]) + my.to_bytes(2, "big")
                             + bytes([0, 0x00 if target else 0x24, 0])))

    def deliver(self, target, data):
        if len(data) < 4 or data[0] != 0x7C:
            say("to %s: %s" % (target, show(0, data)))
            return
        count, ordinal, kind, payload = data[1], data[2], data[3], data[4:]
        say("to %s: packet %d of %d (%s): %s" % (target, ordinal + 1, count, TYPES.get(kind, kind),
                                               show(kind, payload)))
        parts = self.parts.setdefault(target, {})
        parts[ordinal] = payload
        if len(parts) == count:
            del self.parts[target]
            whole = b"".join(parts[i] for i in sorted(parts))
            say("message to %s (%s, %d bytes): %s" % (target, TYPES.get(kind, kind), len(whole),
                                                     show(kind, whole)))

    def send_to_host(self, line):
        word, _, rest = line.partition(" ")
        try:
            kind, data = {"string": lambda: (0, rest.encode("utf-8")),
                          "data": lambda: (2, bytes.fromhex(rest)),
                          "picture": lambda: (1, open(rest, "rb").read())}[word]()
        except (KeyError, ValueError, OSError) as error:
            say("cannot send %r (%s); use: string TEXT | data HEX | picture FILE" % (line, error))
            return
        node = self.nodes[0]
        chunks = [data[i:i + MAX_PAYLOAD] for i in range(0, len(data), MAX_PAYLOAD)]
        for ordinal, chunk in enumerate(chunks):
            packet = bytes([0x7C, len(chunks), ordinal, kind]) + chunk
            self.write(frame(b"\x90" + node.address() + node.my.to_bytes(2, "big") + b"\x01" + packet))
        say("%s sent %d bytes in %d packets" % (node.identifier, len(data), len(chunks)))


def show(kind, data):
    return data.decode("utf-8", "replace") if kind == 0 else data.hex(" ").upper()


def main():
    parser = argparse.ArgumentParser(description="XBee radio stand-in on a pseudo-terminal")
    parser.add_argument("port", type=int)
    parser.add_argument("--nodes", type=int, default=1)
    args = parser.parse_args()

    master, slave = pty.openpty()
    tty.setraw(slave)
    link = "COM%d" % args.port
    if os.path.lexists(link):
        os.remove(link)
    os.symlink(os.ttyname(slave), link)
    radio = Radio(master, args.nodes)
    for node in radio.nodes:
        say("%s: SH %08X SL %08X MY %04X" % (node.identifier, node.sh, node.sl, node.my))
    say("radio ready on %s" % link)
    pending = b""
    try:
        while True:
            ready = select.select([master, sys.stdin.fileno()], [], [])[0]
            if master in ready:
                radio.read_from_host(os.read(master, 4096))
            if sys.stdin.fileno() in ready:
                data = os.read(sys.stdin.fileno(), 4096)
                if not data:
                    break
                pending += data
                while b"\n" in pending:
                    line, pending = pending.split(b"\n", 1)
                    if line.strip():
                        radio.send_to_host(line.decode("utf-8").strip())
    except KeyboardInterrupt:
        pass
    finally:
        os.remove(link)


if __name__ == "__main__":
    main()
