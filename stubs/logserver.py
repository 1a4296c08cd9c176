#!/usr/bin/env python3
# Stand-in for the log server that Program.udpsend reports to: prints each UDP datagram it
# receives as one line. Usage: python3 stubs/logserver.py [port]  (default 5140, on localhost)
import socket, sys

sock = socket.socket(socket.AF_INET, socket.SOCK_DGRAM)
sock.bind(("localhost", int(sys.argv[1]) if len(sys.argv) > 1 else 5140))
while True:
    data, _ = sock.recvfrom(65535)
    print(data.decode("utf-8", "replace"), flush=True)
