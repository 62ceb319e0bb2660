#!/usr/bin/env bash
# Stand-in for the projector (a device; not part of my_rs232): a virtual serial line made with
# socat, /dev/ttyS90 for the program and /dev/ttyS91 for the projector's side. Every code that
# reaches the projector is printed in hex on this terminal. The LD_PRELOAD shim modemlines.c lets
# Mono's SerialPort open the pty. Usage: stubs/projector.sh COMMAND [ARG...]
set -e
here=$(cd "$(dirname "$0")" && pwd)
shim=$(mktemp -d)/modemlines.so
gcc -shared -fPIC -O2 -o "$shim" "$here/modemlines.c" -ldl
socat -x PTY,link=/dev/ttyS90,rawer PTY,link=/dev/ttyS91,rawer 2> >(grep --line-buffered -v '^[>-]' | sed -u 's/^ */projector received: /' >&2) &
socat_pid=$!
trap 'kill $socat_pid 2>/dev/null; rm -rf "$(dirname "$shim")"' EXIT
while [ ! -e /dev/ttyS90 ] || [ ! -e /dev/ttyS91 ]; do sleep 0.1; done
# Both ends stay open here, so that the program's closing of the port does not end socat.
exec 3<>/dev/ttyS90 4<>/dev/ttyS91
LD_PRELOAD="$shim" "$@"
